/*
 * Adds English and Swedish branches of a start page and an English child page to the in-memory
 * site, then prints the message from one job run.
 */
#:project ../src/ReindexerJob.csproj
// The host: fills the site and runs the job.
using EPiServer;
using EPiServer.Core;
using ZensaRia.SoftLinkReIndexer;

DataFactory.Instance.AddRange(
[
    new PageData(ContentReference.StartPage, "Start", "en", "href=\"/about\""),
    new PageData(ContentReference.StartPage, "Start", "sv", "href=\"/about\""),
    new PageData(new ContentReference(), "About", "en", "href=\"/\"", ContentReference.StartPage),
]);
Console.WriteLine(new ReindexerJob().Execute());
