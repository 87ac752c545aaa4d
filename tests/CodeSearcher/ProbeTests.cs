using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

namespace Tests.CodeSearcher
{
    public class ProbeTests
    {
        private readonly ITestOutputHelper _out;
        public ProbeTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Probe()
        {
            try { new KellermanSoftware.FileSearchLibrary.FileSearchLogic("Code Searcher 20191029", "YOUR-LICENSE-KEY"); _out.WriteLine("licence ok"); }
            catch (Exception ex) { _out.WriteLine("licence: " + ex.Message); }

            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    _out.WriteLine("form " + f.GetType().FullName + " " + f.Text);
                    foreach (var fi in f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(x => x.FieldType == typeof(string)))
                        _out.WriteLine("  " + fi.Name + "=" + fi.GetValue(f));
                    if (f.GetType().Name == "MessageBoxForm") f.Close();
                }
            };
            timer.Start();
            MessageBox.Show("hello text", "cap");
            timer.Stop();
        }
    }
}
