/*
 * Checks that the string bridge answers an API name nobody registered in two ways: it returns an
 * empty string, and it sends one JSON reply with code -1 to the default callback. That reply
 * carries the caller's _id_ and the API name.
 */
using System.Collections.Generic;
using CYRARIX;
using Xunit;

namespace CYRARIX.Tests
{
    public class BridgeTests
    {
        [Fact]
        public void UnknownApiReachesDefaultCallbackWithCallersId()
        {
            Sdk.Reset();
            var answers = new List<string>();
            FNSDKPCBridge.setCallbackDefaultCSharp(json => answers.Add(json));

            string ret = FNSDKPCBridge.invokeCSharp("noSuchApi", "{\"_id_\":\"42\",\"a\":\"b\"}");

            Assert.Equal("", ret);
            FNParam answer = Assert.Single(answers);
            Assert.Equal("-1", answer["code"]);
            Assert.Equal("42", answer["_id_"]);
            Assert.Equal("noSuchApi", answer["_api_"]);
            Assert.Contains("noSuchApi", answer["msg"]);
        }
    }
}
