/*
 * Tests for how the app stores its config, how object numbers are ordered and how report templates
 * are handled. Each test that touches files works under a fresh GUID-named temp path and removes
 * it afterwards. The template test also switches the process's current directory, because it
 * writes template files by relative name and expects the report to find and delete them there. It
 * restores the directory in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace FenteRo.Tests
{
    public class AppTests
    {
        [Fact]
        public void ConfigKeepsItsSettingsButNeverThePassword()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            Config config = Config.LoadConfig(file);
            // A config file that does not exist yet gives the default settings, with localhost as
            // host.
            Assert.Equal("localhost", config._host);
            config._host = "pcn.local";
            config._port = 5123;
            config._user = "Оператор";
            config._password = "secret";
            config._skin = 2;
            config._showObjectNumber = false;
            config._headerOnFirstPage = true;
            config.Store();

            Config loaded = Config.LoadConfig(file);
            Assert.DoesNotContain("secret", File.ReadAllText(file));
            Assert.Null(loaded._password);
            Assert.Equal("pcn.local", loaded._host);
            Assert.Equal(5123, loaded._port);
            Assert.Equal("Оператор", loaded._user);
            Assert.Equal(2, loaded._skin);
            Assert.False(loaded._showObjectNumber);
            Assert.True(loaded._headerOnFirstPage);
            File.Delete(file);
        }

        [Fact]
        public void ObjectNumbersSortByNumberThenSubNumber()
        {
            // The expected order puts 1.24 after 1.9, so the parts must compare as numbers; plain
            // text comparison would put 1.24 first.
            var numbers = new List<ObjectNumberType> { new ObjectNumberType("2"), new ObjectNumberType("1.24"), new ObjectNumberType("1.9") };
            numbers.Sort();
            Assert.Equal(new[] { "1.9", "1.24", "2" }, numbers.Select(x => x.Value));
        }

        [Fact]
        public void ReportListsItsOwnTemplatesAndDeletesThem()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string saved = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                File.WriteAllText("ObjectGuard_1.ptpl", "<template name=\"Утро\" saveobjects=\"True\"/>");
                File.WriteAllText("ObjectGuard_2.ptpl", "<template name=\"Вечер\"/>");
                // The ObjectTech prefix belongs to another report, so this report's list must not
                // include it.
                File.WriteAllText("ObjectTech_1.ptpl", "<template name=\"Чужой\"/>");
                // Truncated XML: the unreadable template must be left out of the list without
                // making the constructor fail.
                File.WriteAllText("ObjectGuard_3.ptpl", "<template name=\"Обры");

                var report = new Report_Object_Guard();
                var templates = report.TemplateList.OrderBy(x => x.Guid).ToList();

                Assert.Equal(2, templates.Count);
                // saveobjects="True" adds the suffix to the shown name and checks the item.
                Assert.Equal("Утро [+ выбранные объекты]", templates[0].Text);
                Assert.True(templates[0].IsChecked);
                Assert.Equal("Вечер", templates[1].Text);
                Assert.False(templates[1].IsChecked);

                int index = report.TemplateList.IndexOf(templates[0]);
                Assert.True(report.DeleteTemplate(index));
                Assert.False(File.Exists("ObjectGuard_1.ptpl"));
                Assert.Equal(new[] { "Вечер" }, report.TemplateList.Select(x => x.Text));
                // An index past the end of the list yields false instead of throwing.
                Assert.False(report.DeleteTemplate(5));
            }
            finally
            {
                Directory.SetCurrentDirectory(saved);
                Directory.Delete(dir, true);
            }
        }
    }
}
