/*
 * Checks the shared Common helpers directly: unique-name numbering, duplicate listing, relative
 * paths, how contract type names map to editors and converted values, time formatting, file
 * operations and temporary files. Each test stands alone. The culture test sets the current
 * culture back, and the file test deletes its folder, in finally blocks, so a failed assertion
 * leaves nothing changed for later tests.
 */
using DataStudio.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xunit;
using DataStudio.Common.Utilities.Enumerations;

namespace DataStudio.Tests
{
    /// <summary>
    /// The Common rules that importing, copying, syncing, transforms, models and file handling
    /// rest on.
    /// </summary>
    public class CommonRulesTests
    {
        /// <summary>
        /// Worked rows: "walk" and "walk_001" are taken, so format "00#" gives walk_002. With
        /// ignoreCase, "WALK (conflict)" clashes and "(1)" is taken, so "(2)" follows. "Label"
        /// clashes with "label" only when case is ignored, and style None then appends " 1". A free
        /// name comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData("walk", new[] { "run" }, UniqueNameType.Underscore, "", false, "walk")]
        [InlineData("walk", new[] { "walk", "walk_001" }, UniqueNameType.Underscore, "00#", false, "walk_002")]
        [InlineData("walk (Conflict)", new[] { "WALK (conflict)", "walk (Conflict) (1)" }, UniqueNameType.Parentheses, "", true, "walk (Conflict) (2)")]
        [InlineData("Label", new[] { "label" }, UniqueNameType.None, "", true, "Label 1")]
        [InlineData("Label", new[] { "label" }, UniqueNameType.None, "", false, "Label")]
        public void FindUniqueName_AddsTheFirstFreeNumberInTheStyleAsked(string name, string[] existing, UniqueNameType type, string format, bool ignoreCase, string expected)
        {
            Assert.Equal(expected, name.FindUniqueName(new List<string>(existing), type, format, ignoreCase));
        }

        [Fact]
        public void GetDuplicates_ListsEachRepeatedValueOnce()
        {
            // "x" occurs three times and "y" twice, yet each is listed once, in first-seen order.
            // "z" is not listed, and "X" is not counted as "x".
            Assert.Equal(new[] { "x", "y" }, new List<string> { "x", "y", "x", "z", "y", "x", "X" }.GetDuplicates());
        }

        [Theory]
        [InlineData("videos/a.mp4")]
        [InlineData("../other/a.mp4")]
        public void MakeRelativePath_GivesAPathThatResolvesAgainstTheProjectFolder(string relative)
        {
            // The project folder need not exist; only the path strings are compared.
            var projectDirectory = Path.Combine(Path.GetTempPath(), "project");
            var absolute = Path.GetFullPath(Path.Combine(projectDirectory, relative));

            var result = ObjectHelper.MakeRelativePath(Path.Combine(projectDirectory, "project.dsproj"), absolute);

            // The expected value uses the platform separator, so on Windows "../other/a.mp4" is
            // expected as "..\other\a.mp4".
            Assert.Equal(Path.Combine(relative.Split('/')), result);
            // A path that is already relative comes back as given.
            Assert.Equal("videos/a.mp4", ObjectHelper.MakeRelativePath(Path.Combine(projectDirectory, "project.dsproj"), "videos/a.mp4"));
        }

        [Theory]
        [InlineData("List", InputContractType.List)]
        [InlineData("bool", InputContractType.Boolean)]
        [InlineData("Boolean", InputContractType.Boolean)]
        [InlineData("float", InputContractType.Text)]
        [InlineData(null, InputContractType.Text)]
        public void GetInputContractType_EditsAllButBooleansAndListsAsText(string type, InputContractType expected)
        {
            // Only the list and boolean names map to their own editors; null and any other name,
            // such as "float", fall back to Text.
            Assert.Equal(expected, ObjectHelper.GetInputContractType(type));
        }

        [Theory]
        [InlineData("int", "42", 42)]
        [InlineData("Integer", 7L, 7)]
        [InlineData("float", "2.5", 2.5)]
        [InlineData("numeric", "1e3", 1000.0)]
        [InlineData("bool", "True", true)]
        [InlineData("str", 2.5, "2.5")]
        [InlineData("list", new object[] { 1, "a" }, new object[] { 1, "a" })]
        public void ConvertToValidType_ConvertsToTheContractTypeInTheInvariantCulture(string type, object value, object expected)
        {
            var culture = CultureInfo.CurrentCulture;
            // In German culture "." is a group separator, so a culture-sensitive parse of "2.5"
            // would give 25 and 2.5 would print as "2,5"; the passing rows show the conversion
            // ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var converted = ObjectHelper.ConvertToValidType("p", type, value);
                Assert.Equal(expected, converted);
                // The exact type is checked: "int" gives an int rather than a long, a long 7 under
                // "Integer" becomes an int, and an object array becomes a List<object>.
                Assert.IsType(expected is object[] ? typeof(List<object>) : expected.GetType(), converted);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TimeFormatters_ShowHoursBeyondADayAndMilliseconds()
        {
            // 90061001 ms is 25 h (90000000 ms) plus 61001 ms, which gives 25:01:01. The hours do
            // not wrap at 24, and the leftover millisecond is not shown.
            Assert.Equal("25:01:01", ObjectHelper.GetTimeElapsed(90061001));
            // 1 min 2 s 34 ms is shown with the milliseconds padded to three digits.
            Assert.Equal("00:01:02.034", ObjectHelper.FormatTimeMilliseconds(new TimeSpan(0, 0, 1, 2, 34)));
        }

        [Fact]
        public void FileOperations_CreateCopyRenameAndDeleteFoldersAndFiles()
        {
            // A fresh GUID folder keeps separate runs from touching each other's files.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                var nested = Path.Combine(root, "a", "b");
                Assert.True(FileOperations.CreateDirectory(nested));
                // Creating a folder that already exists still reports success, and the missing
                // parent "a" was created along the way.
                Assert.True(FileOperations.CreateDirectory(nested));
                File.WriteAllText(Path.Combine(nested, "f.csv"), "new");

                var copy = Path.Combine(root, "copy");
                Assert.True(FileOperations.CopyDirectory(Path.Combine(root, "a"), copy));
                // The copy is recursive: the file in subfolder b arrives under the copy.
                Assert.Equal("new", File.ReadAllText(Path.Combine(copy, "b", "f.csv")));

                File.WriteAllText(Path.Combine(root, "g.csv"), "old");
                // g.csv already exists, and the copy replaces its contents.
                Assert.True(FileOperations.CopyFile(Path.Combine(nested, "f.csv"), Path.Combine(root, "g.csv")));
                Assert.Equal("new", File.ReadAllText(Path.Combine(root, "g.csv")));

                Assert.True(FileOperations.RenameFile(Path.Combine(root, "g.csv"), Path.Combine(root, "h.csv")));
                Assert.True(FileOperations.RenameDirectory(copy, Path.Combine(root, "moved")));
                // Renaming a folder moves it, so the old path no longer exists.
                Assert.True(File.Exists(Path.Combine(root, "h.csv")) && Directory.Exists(Path.Combine(root, "moved", "b")) && !Directory.Exists(copy));

                Assert.True(FileOperations.DeleteFile(Path.Combine(root, "h.csv")));
                // Deleting a file that is already gone still reports success; the same holds for
                // the folder below.
                Assert.True(FileOperations.DeleteFile(Path.Combine(root, "h.csv")));
                Assert.True(FileOperations.DeleteDirectory(Path.Combine(root, "a")));
                Assert.True(FileOperations.DeleteDirectory(Path.Combine(root, "a")));
                Assert.False(File.Exists(Path.Combine(root, "h.csv")) || Directory.Exists(Path.Combine(root, "a")));
            }
            finally
            {
                // A recursive delete, so whatever the test left behind goes, even after a failed
                // assertion.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void DisposableTempFile_NamesTheFileByTypeAndDeletesItOnDispose()
        {
            // Two temp files asked for under the same name get different paths, and the name keeps
            // "walk" with the type's extension.
            var first = new DisposableTempFile("walk", FileType.Qlsm);
            var second = new DisposableTempFile("walk", FileType.Qlsm);
            var unnamed = new DisposableTempFile();
            File.WriteAllText(first.FilePath, "data");

            Assert.Equal("walk.qlsm", Path.GetFileName(first.FilePath));
            Assert.NotEqual(first.FilePath, second.FilePath);
            // The parameterless constructor creates the file itself; nothing was written to it
            // here.
            Assert.True(File.Exists(unnamed.FilePath));

            first.Dispose();
            second.Dispose();
            unnamed.Dispose();
            // Disposing removes the named file's whole folder, not just the file, and deletes the
            // unnamed file.
            Assert.False(Directory.Exists(Path.GetDirectoryName(first.FilePath)) || File.Exists(unnamed.FilePath));
        }
    }
}
