/*
 * Drives the Password dialog through its blocking Execute call. A timer acts on the visible dialog
 * as a user would, and the test then checks the returned flag and text. The assembly-wide
 * attribute turns off parallel runs for every test class here, so forms and serial ports are used
 * by one test at a time.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PasswordTests
    {
        // Runs the action on the open dialog from a WinForms timer, then calls Execute.
        internal static bool Execute(Action<Form> act, out string strEingabe)
        {
            using (var dialog = new Briromex.Password.Password())
            using (var timer = new Timer { Interval = 200 })
            {
                // The first tick can come before the dialog is shown; waiting for Visible and then
                // stopping the timer makes the action run once, inside the dialog's message loop.
                timer.Tick += (s, e) => { if (dialog.Visible) { timer.Stop(); act(dialog); } };
                timer.Start();
                return dialog.Execute(out strEingabe);
            }
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Find also searches nested controls; a name that is missing throws
            // IndexOutOfRangeException at [0].
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void OkButtonConfirmsTheTypedText()
        {
            string strEingabe;
            bool bOK = Execute(f => { Find<TextBox>(f, "textBox1").Text = "geheim"; Find<Button>(f, "button2").PerformClick(); }, out strEingabe);
            Assert.True(bOK);
            Assert.Equal("geheim", strEingabe);
        }

        [Fact]
        public void EnterInTheTextBoxConfirms()
        {
            string strEingabe;
            bool bOK = Execute(f =>
            {
                var textBox = Find<TextBox>(f, "textBox1");
                textBox.Text = "1234";
                // OnKeyDown is protected, so reflection raises the key event as if Enter had been
                // pressed in the box.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(textBox, new object[] { new KeyEventArgs(Keys.Enter) });
            }, out strEingabe);
            Assert.True(bOK);
            Assert.Equal("1234", strEingabe);
        }

        [Fact]
        public void CancelReturnsFalseAndNull()
        {
            string strEingabe;
            bool bOK = Execute(f => { Find<TextBox>(f, "textBox1").Text = "geheim"; Find<Button>(f, "button1").PerformClick(); }, out strEingabe);
            Assert.False(bOK);
            Assert.Null(strEingabe);
        }
    }
}
