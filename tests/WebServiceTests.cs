/*
 * Tests the SOAP-style web service path. Posts go through WebServiceManager's WSServerInfoImpl,
 * and the result arrives on its OnResponse event as a success flag plus text. Failures are retried
 * and logged to the console before a single false response. SoapResultHandler is also driven
 * directly by SmallXmlParser to check how it picks its result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace VELNOTIX.Tests
{
    public class WebServiceTests : IDisposable
    {
        private readonly Host m_host = new Host();
        private readonly List<string> m_responses = new List<string>();

        public void Dispose()
        {
            m_host.Dispose();
        }

        [Fact]
        public void PostRaisesTheReturnElementsText()
        {
            m_host.Write("www/serverlist.txt", "servers <&> 1");
            Host.Fresh<WebServiceManager>();
            WSServerInfoImpl serverInfo = WebServiceManager.Ins.ServerInfoImpl;
            // Responses are recorded as "flag:text", so each assertion checks both the flag and
            // the text at once.
            serverInfo.OnResponse += (ok, text) => m_responses.Add(ok + ":" + text);

            serverInfo.PostAsync("<Envelope/>");
            Host.RunUntil(() => m_responses.Count > 0);

            // The text arrives exactly as written to the fixture, with "<", "&" and ">" intact.
            Assert.Equal(new[] { "True:servers <&> 1" }, m_responses);
        }

        [Fact]
        public void PostWhereNothingListensFailsOnceAfterAllTries()
        {
            Host.Fresh<WebServiceManager>();
            // A free port with no listener guarantees that every try fails.
            var handler = new WSServerInfoImpl("http://127.0.0.1:" + Host.FreePort() + "/none");
            handler.OnResponse += (ok, text) => m_responses.Add(ok + ":" + text);
            // Console output is captured to count the error lines. It is restored in finally so a
            // failing test does not leave the console redirected.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                // The last argument is the number of tries, and each failed try logs one error.
                handler.PostAsync("<Envelope/>", 5f, 3);
                Host.RunUntil(() => m_responses.Count > 0);
                // The extra frames show that no second response follows the first.
                Host.RunFrames(20);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Single(m_responses);
            Assert.StartsWith("False:", m_responses[0]);
            // Splitting on the message yields one more piece than there are occurrences.
            Assert.Equal(3, log.ToString().Split("request ws error").Length - 1);
        }

        [Fact]
        public void ResultIsTheTextOfTheLastReturnElementInAnyCase()
        {
            string result = "unset";
            var handler = new SoapResultHandler(r => result = r);

            new SmallXmlParser().Parse(new StringReader("<a><Return>one</Return><b>x</b><RETURN>two</RETURN></a>"), handler);
            // The last Return element wins, and the tag is matched regardless of case.
            Assert.Equal("two", result);

            new SmallXmlParser().Parse(new StringReader("<a><b>x</b></a>"), handler);
            // The same handler reused on a document without Return reports null.
            Assert.Null(result);

            Assert.ThrowsAny<Exception>(() => new SmallXmlParser().Parse(new StringReader("not xml"), handler));
        }
    }
}
