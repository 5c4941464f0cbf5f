/*
 * Checks three CommonFunc helpers: CSV quoting of list items, creation of nested folders, and
 * turning a path into a normalised absolute path.
 */
using System;
using System.IO;
using EgMaint;
using Xunit;

namespace ResetTests
{
    public class CommonFuncTests
    {
        [Fact]
        public void CsvList_QuotesItemsAndDoublesInnerQuotes()
        {
            var list = new CommonFunc.CsvList<string>();
            list.Add("a,b");
            list.Add("say \"hi\"");
            // Each item is expected to be wrapped in double quotes, with any inner quote doubled.
            // The comma in a,b is therefore kept inside one quoted field, and the two quotes
            // around hi become pairs.
            Assert.Equal(new[] { "\"a,b\"", "\"say \"\"hi\"\"\"" }, list);
        }

        [Fact]
        public void gfMakeFolder_CreatesAcceptsExistingAndFailsUnderAFile()
        {
            // A fresh, uniquely named folder keeps parallel runs apart, and the finally block
            // removes it recursively even when an assertion fails.
            string root = Directory.CreateTempSubdirectory("egmaint").FullName;
            try
            {
                string path = Path.Combine(root, "a", "b");
                // The first call has to create both missing levels, a and b; the second call on
                // the now existing folder must still return true.
                Assert.True(CommonFunc.gfMakeFolder(path));
                Assert.True(Directory.Exists(path));
                Assert.True(CommonFunc.gfMakeFolder(path));

                File.WriteAllText(Path.Combine(root, "file"), "");
                // The parent here is an ordinary file, so the folder cannot be made; the helper
                // must report false rather than throw.
                Assert.False(CommonFunc.gfMakeFolder(Path.Combine(root, "file", "c")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void fnIsValidPath_MakesPathAbsoluteAndRejectsMalformedOne()
        {
            // 他の試験が作業フォルダを移すので、作業フォルダに依らないパスで確かめる
            string path = Path.Combine(Path.GetTempPath(), "a", "..", "b.txt");
            Assert.True(CommonFunc.fnIsValidPath(ref path));
            // The ".." step is expected to be resolved, so the path under the temp folder through
            // a/../b.txt becomes the path to b.txt.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "b.txt"), path);

            // An embedded NUL character makes the path malformed, and the helper must return false
            // instead of throwing.
            string bad = "a\0b";
            Assert.False(CommonFunc.fnIsValidPath(ref bad));
        }
    }
}
