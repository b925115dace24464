// A plain stand-in for the EPiServer CMS: what src/ calls, on an in-memory site.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.PlugIn
{
    public class ScheduledPlugInAttribute : Attribute
    {
        public string DisplayName;
    }
}

namespace EPiServer.BaseLibrary.Scheduling
{
    public abstract class JobBase
    {
        public bool IsStoppable;
        public abstract string Execute();
        public abstract void Stop();
        /// <summary>
        /// This stub writes the message to the console, whereas EPiServer's JobBase raises its
        /// StatusChanged event.
        /// </summary>
        protected void OnStatusChanged(string message) => Console.WriteLine(message);
    }
}

namespace EPiServer.Core
{
    /// <summary>
    /// This stub has no ID and no equality override, so == matches only the same instance, unlike
    /// EPiServer's ContentReference, which compares IDs.
    /// </summary>
    public class ContentReference
    {
        public static readonly ContentReference StartPage = new();
    }

    public record PageData(ContentReference ContentLink, string Name, string LanguageBranch, string Body, ContentReference ParentLink = null);

    public class PageDataCollection(IEnumerable<PageData> pages) : List<PageData>(pages);
}

namespace EPiServer
{
    public interface IContentRepository
    {
        PageDataCollection GetLanguageBranches(ContentReference contentLink);
        IEnumerable<PageData> GetChildren(ContentReference contentLink);
    }

    public class DataFactory : List<PageData>, IContentRepository
    {
        public static DataFactory Instance => ServiceLocation.ServiceLocator.Current.GetInstance<DataFactory>();
        public PageData GetPage(ContentReference contentLink) => GetLanguageBranches(contentLink).First();
        public PageDataCollection GetLanguageBranches(ContentReference contentLink) => new(this.Where(page => page.ContentLink == contentLink));
        public IEnumerable<PageData> GetChildren(ContentReference contentLink) => this.Where(page => page.ParentLink == contentLink).DistinctBy(page => page.ContentLink);
    }
}

namespace EPiServer.DataAbstraction
{
    public class ContentSoftLinkIndexer
    {
        public IList<Uri> GetLinks(PageData page) => page.Body.Split("href=\"").Skip(1).Select(link => new Uri(link.Remove(link.IndexOf('"')), UriKind.RelativeOrAbsolute)).ToList();
    }

    public class ContentSoftLinkRepository : Dictionary<(ContentReference, string), IList<Uri>>
    {
        public void Save(ContentReference contentLink, string languageBranch, IList<Uri> links) => this[(contentLink, languageBranch)] = links;
    }
}

namespace EPiServer.ServiceLocation
{
    public class ServiceLocator
    {
        public static ServiceLocator Current = new();
        private readonly object[] _services = { new DataFactory(), new ContentSoftLinkIndexer(), new ContentSoftLinkRepository() };
        public T GetInstance<T>() => _services.OfType<T>().First();
    }
}
