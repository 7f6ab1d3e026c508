using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using Intel.EVLEVIA.Utils;
using Xunit;

namespace Intel.EVLEVIA.Common.UI.Tests
{
    /// <summary>
    /// The message table: every message id the program's code names has an entry (a missing one
    /// reads as the id's name), and a text left empty on purpose reads as empty.
    /// </summary>
    public class MessageTextsTests
    {
        [Fact]
        public void EveryNamedMessageIdHasAText()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "EVLEVIA.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var tests = Path.Combine(root, "tests") + Path.DirectorySeparatorChar;

            var named = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
                .Where(file => (file.EndsWith(".cs") || file.EndsWith(".xaml")) && !file.StartsWith(tests))
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"(?<!\w)MessagesId\.(\w+)").Cast<Match>())
                .Select(match => match.Groups[1].Value)
                .Distinct();
            // Some texts equal their id's name (Warning, Error): the table itself is asked, matching
            // names as LocalizedMessages does.
            var table = new ResourceManager("Intel.EVLEVIA.Utils.MessagesResource", typeof(MessagesId).Assembly) { IgnoreCase = true };
            var withoutText = named.Where(name => table.GetString(name, CultureInfo.InvariantCulture) == null).ToList();

            Assert.Empty(withoutText);
            Assert.Equal("", LocalizedMessages.GetMessage(MessagesId.EMPTY));
            Assert.Equal("", LocalizedMessages.GetMessage(MessagesId.Empty));
        }
    }
}
