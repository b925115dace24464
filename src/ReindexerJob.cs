/*
 * Runs a stoppable scheduled maintenance job: Stop only sets a flag, while Execute resolves the
 * soft-link indexer and the soft-link and content repositories from the service locator and resets
 * the counters. It then loads the start page's language branches into fields and hands the start
 * page to CheckPages. The error text that CheckPages returns decides the job's status message, so
 * these fields must be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.BaseLibrary.Scheduling;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using EPiServer.DataAbstraction;
using EPiServer;
using EPiServer.Core;

namespace ZensaRia.SoftLinkReIndexer
{
    [ScheduledPlugIn(DisplayName = "SoftLink Reindexer")]
    public partial class ReindexerJob : JobBase
    {
        /// <summary>
        /// Only Stop sets this flag; CheckPages reads it once a page.
        /// </summary>
        private bool _stopSignaled;
        private ContentSoftLinkIndexer _contentSoftLinkIndexer;
        private ContentSoftLinkRepository _contentSoftLinkRepository;
        private IContentRepository _contentRepository;

        /// <summary>
        /// Reported in the success message, so 12 links found across 3 pages read as "re-indexed 12
        /// links on 3 pages".
        /// </summary>
        private int _pageCount;
        private int _linkCount;

        private PageDataCollection _allLanguages;

        /// <summary>
        /// Default constructor.
        ///
        /// Indicates that the job can be stopped.
        /// </summary>
        public ReindexerJob()
        {
            IsStoppable = true;
        }

        /// <summary>
        /// Called when a user clicks on Stop for a manually started job, or when ASP.NET shuts down.
        /// </summary>
        public override void Stop()
        {
            _stopSignaled = true;
        }

        /// <summary>
        /// Called when a scheduled job executes
        /// </summary>
        /// <returns>A status message to be stored in the database log and visible from admin mode</returns>
        public override string Execute()
        {
            _contentSoftLinkIndexer = ServiceLocator.Current.GetInstance<ContentSoftLinkIndexer>();
            _contentSoftLinkRepository = ServiceLocator.Current.GetInstance<ContentSoftLinkRepository>();
            _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // Reset on every run so that counts left from an earlier run on the same instance do
            // not carry over.
            _pageCount = 0;
            _linkCount = 0;
            _allLanguages = DataFactory.Instance.GetLanguageBranches(ContentReference.StartPage);

            OnStatusChanged(String.Format("Starting execution of {0}", this.GetType()));

            string errorMessages = CheckPages(DataFactory.Instance.GetPage(ContentReference.StartPage));
            // A null or empty string means success; any other text is returned as the status
            // instead of the counts.
            if (String.IsNullOrEmpty(errorMessages))
            {
                return String.Format("Job succeded - re-indexed {0} links on {1} pages.", _linkCount, _pageCount);
            }
            else
            {
                return errorMessages;
            }
        }

        /// <summary>
        /// Re-indexes this page and all under it in each of _allLanguages; returns the errors.
        /// </summary>
        private string CheckPages(PageData startPage)
        {
            string errorMessages = "";
            Stack<PageData> pages = new([startPage]);
            while (pages.Count > 0 && !_stopSignaled)
            {
                PageData page = pages.Pop();
                _pageCount++;
                foreach (PageData branch in _contentRepository.GetLanguageBranches(page.ContentLink).IntersectBy(_allLanguages.Select(language => language.LanguageBranch), branch => branch.LanguageBranch))
                {
                    try
                    {
                        IList<Uri> links = _contentSoftLinkIndexer.GetLinks(branch);
                        _contentSoftLinkRepository.Save(branch.ContentLink, branch.LanguageBranch, links);
                        _linkCount += links.Count;
                    }
                    catch (Exception e)
                    {
                        errorMessages += String.Format("{0} ({1}): {2}\n", branch.Name, branch.LanguageBranch, e.Message);
                    }
                }
                foreach (PageData child in _contentRepository.GetChildren(page.ContentLink))
                {
                    pages.Push(child);
                }
            }
            return _stopSignaled ? errorMessages + "Job was stopped." : errorMessages;
        }
    }
}
