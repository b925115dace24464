/*
 * Tests the reindexer job on a three-page in-memory site that is rebuilt before each test. The
 * cases are a run with a malformed link in the Swedish start page, a rerun after that link is
 * repaired, and a stop issued before any run.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ZensaRia.SoftLinkReIndexer;

[TestClass]
public class ReindexerJobTests
{
    [TestInitialize]
    public void BuildSite()
    {
        // A fresh locator gives each test a new DataFactory and repository, since
        // DataFactory.Instance and the repository are both resolved through Current.
        ServiceLocator.Current = new ServiceLocator();
        DataFactory.Instance.AddRange(
        [
            new PageData(ContentReference.StartPage, "Start", "en", "href=\"/a\""),
            new PageData(ContentReference.StartPage, "Start", "sv", "href=\"http://[\""),
            new PageData(new ContentReference(), "Child", "en", "href=\"/\" href=\"/b\"", ContentReference.StartPage),
        ]);
    }

    [TestMethod]
    public void Execute_GoesOnPastMalformedLinks_ThenReindexesEachPageInItsLanguages()
    {
        ContentSoftLinkRepository repository = ServiceLocator.Current.GetInstance<ContentSoftLinkRepository>();
        ReindexerJob job = new ReindexerJob();

        StringAssert.StartsWith(job.Execute(), "Start (sv): ");
        // The two saved entries are the English start page and the child. The Swedish branch,
        // whose link is malformed, is the one left out.
        Assert.AreEqual(2, repository.Count);

        DataFactory.Instance[1] = DataFactory.Instance[1] with { Body = "href=\"/a\"" };
        // Four links are 1 from each start branch plus 2 on the child. Two pages are the start
        // page and the child, with the start page counted once across its languages.
        Assert.AreEqual("Job succeded - re-indexed 4 links on 2 pages.", job.Execute());
        Assert.AreEqual(3, repository.Count);
    }

    [TestMethod]
    public void Stop_BeforeExecute_ReportsStopped()
    {
        ReindexerJob job = new ReindexerJob();
        job.Stop();

        Assert.AreEqual("Job was stopped.", job.Execute());
    }
}
