/*
 * Tests SEMessenger and SEFuncGetter, whose listeners and getters are keyed by name and typed by
 * signature. Their tables are static and shared by every test, so each test uses its own names and
 * removes what it adds.
 */
using System;
using Xunit;

namespace VELNOTIX.Tests
{
    public class MessengerTests
    {
        [Fact]
        public void ListenerAddedTwiceIsCalledOnceAndNotAfterRemoval()
        {
            int calls = 0;
            string got = null;
            Action<int, string> handler = (n, s) => { calls += n; got = s; };
            SEMessenger<int, string>.AddListener("m.twice", handler);
            // Adding the same delegate a second time does not register it twice, so one broadcast
            // counts one call.
            SEMessenger<int, string>.AddListener("m.twice", handler);

            SEMessenger<int, string>.Broadcast("m.twice", 1, "hello");
            Assert.Equal(1, calls);
            Assert.Equal("hello", got);

            SEMessenger<int, string>.RemoveListener("m.twice", handler);
            // The non-generic HasListener sees that the name is gone once its last listener is
            // removed.
            Assert.False(SEMessenger.HasListener("m.twice"));
            SEMessenger<int, string>.Broadcast("m.twice", 1, "again");
            Assert.Equal(1, calls);
        }

        [Fact]
        public void AnotherSignatureThrows()
        {
            Action handler = () => { };
            SEMessenger.AddListener("m.signature", handler);
            try
            {
                // Once a name is bound to one signature, broadcasting or adding under another
                // signature throws. Removing a listener from a name that was never used throws
                // too.
                Assert.Throws<BroadcastException>(() => SEMessenger<int>.Broadcast("m.signature", 1));
                Assert.Throws<ListenerException>(() => SEMessenger<int>.AddListener("m.signature", n => { }));
                Assert.Throws<ListenerException>(() => SEMessenger<int, int, int, int>.RemoveListener("m.never", (a, b, c, d) => { }));
            }
            finally
            {
                SEMessenger.RemoveListener("m.signature", handler);
            }
        }

        [Fact]
        public void RequireListenerThrowsWithNoListenerWhileTheDefaultIsSilent()
        {
            // With REQUIRE_LISTENER, a name that has no listener throws. The default mode returns
            // without doing anything.
            Assert.Throws<BroadcastException>(() => SEMessenger<int, int, int>.Broadcast("m.nobody", 1, 2, 3, MessengerMode.REQUIRE_LISTENER));
            SEMessenger<int, int, int>.Broadcast("m.nobody", 1, 2, 3);
        }

        [Fact]
        public void FuncGetterReadsBackItsGetter()
        {
            SEFuncGetter<int, string>.AddGetter("g.double", n => (n * 2).ToString());
            Assert.Equal("8", SEFuncGetter<int, string>.Get("g.double", 4));
            // A Get with another signature gives null, as a missing name does, not an exception.
            Assert.Null(SEFuncGetter<string>.Get("g.double"));
            Assert.Null(SEFuncGetter<int, string>.Get("g.missing", 4));

            // After a second AddGetter under the same name, one RemoveGetter is enough for
            // ContainsGetter to report the name gone.
            SEFuncGetter<int, string>.AddGetter("g.double", n => "second");
            SEFuncGetter<int, string>.RemoveGetter("g.double");
            Assert.False(SEFuncGetterBase.ContainsGetter("g.double"));
        }
    }
}
