using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CameraMouse.Tests
{
    /// <summary>
    /// Closes every form that the code under test opens, as soon as the message loop is idle,
    /// and keeps their titles so that a test can tell what was shown.
    /// </summary>
    public sealed class DialogCloser : IDisposable
    {
        private readonly List<string> _shown = new List<string>();

        public DialogCloser()
        {
            Application.Idle += CloseOpenForms;
        }

        public IList<string> Shown
        {
            get { return _shown; }
        }

        private void CloseOpenForms(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                _shown.Add(form.Text);
                form.Close();
            }
        }

        public void Dispose()
        {
            Application.Idle -= CloseOpenForms;
        }
    }
}
