using PelriRio.json;
using Xunit;

namespace Tests
{
    public class JsonTests
    {
        [Fact]
        public void ObjectParsesAndWritesBack()
        {
            var o = new JSONObject("{'name':'label 1','size':{'w':40,'h':30},'tags':['a',2,true],'none':null}");
            Assert.Equal("label 1", o.GetString("name"));
            Assert.Equal(40, o.GetJSONObject("size").GetInt("w"));
            Assert.Equal("2", o.GetJSONArray("tags").GetString(1));
            Assert.Equal("true", o.GetJSONArray("tags").GetString(2));
            Assert.Equal("null", o.GetString("none"));
            Assert.Equal("{\"name\":\"label 1\",\"size\":{\"w\":40,\"h\":30},\"tags\":[\"a\",2,true],\"none\":null}", o.ToString());
            Assert.Equal(o.ToString(), new JSONObject(o.ToString()).ToString());
        }

        [Fact]
        public void MissingAndWrongValuesThrowJsonException()
        {
            var o = new JSONObject("{\"n\":\"x\"}");
            Assert.Throws<JSONException>(() => o.GetString("absent"));
            Assert.Throws<JSONException>(() => o.GetInt("n"));
            Assert.Null(o.GetJSONArray("absent"));
            Assert.Throws<JSONException>(() => new JSONObject("[1,2]"));
            Assert.Throws<JSONException>(() => new JSONArray("{not json"));
        }

        [Fact]
        public void PutKeepsKeyOrderAndReplaces()
        {
            var o = new JSONObject().Put("b", 1).Put("a", new JSONArray().Put("x")).Put("b", 2);
            Assert.Equal(new[] { "b", "a" }, o.GetKeys());
            Assert.Equal("{\"b\":2,\"a\":[\"x\"]}", o.ToString());
            Assert.Equal(2, o.Length());
        }
    }
}
