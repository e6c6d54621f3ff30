/*
 * Checks StringManager's parsing of string tables. TextFiles hands back text from a dictionary by
 * path, so a table name resolves to root + directory + "/" + name + ".txt", as in "root/" +
 * "strings" + "/menu" + ".txt".
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    // The string tables loaded at start-up (Init_App) go through StringManager.
    public class StringTableTests
    {
        class TextFiles : ITextFileManager
        {
            public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
            /// <summary>
            /// An unknown path throws KeyNotFoundException from the dictionary indexer.
            /// </summary>
            public string LoadTextAssetImmediately(string path) { return Files[path]; }
        }

        [Fact]
        public void ReadsIdAndTextAfterTheSecondCommaAndSkipsShortLines()
        {
            var files = new TextFiles();
            // Lines with fewer than two commas are skipped. The text after the second comma is
            // kept whole, commas included, and an escaped \n becomes a real newline.
            files.Files["root/strings/menu.txt"] = "1,x,Play\n\n2 no commas\n3,only one\n7,x,a,b\n9,x,two\\nlines";
            var manager = new StringManager(files, "root/", "strings");

            IDictionary<int, string> table = manager.ReadStringIDsIntoVector("menu");

            Assert.Equal(new[] { 1, 7, 9 }, new List<int>(table.Keys).ToArray());
            Assert.Equal("Play", manager.GetStringForID(table, 1));
            Assert.Equal("a,b", manager.GetStringForID(table, 7));
            Assert.Equal("two\nlines", manager.GetStringForID(table, 9));
            Assert.Null(manager.GetStringForID(table, 2));
        }

        [Fact]
        public void ABadIdOrADuplicateAbortsTheLoad()
        {
            var files = new TextFiles();
            files.Files["r/d/bad.txt"] = "1,x,ok\nabc,x,text";
            files.Files["r/d/dup.txt"] = "1,x,ok\n1,x,again";
            var manager = new StringManager(files, "r/", "d");

            // A non-numeric id gives FormatException, and a repeated id gives ArgumentException.
            Assert.Throws<System.FormatException>(() => manager.ReadStringIDsIntoVector("bad"));
            Assert.Throws<System.ArgumentException>(() => manager.ReadStringIDsIntoVector("dup"));
        }
    }
}
