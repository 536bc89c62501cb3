using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.Host;
using Xunit;

namespace Tests
{
    // Runs a command of the host whose dialogs are worked as a user works them: each step is done, in
    // turn, on the form of its type once that is shown (a task dialog is a plain Form), from a timer
    // of the dialog's message loop.
    internal static class DialogSteps
    {
        /// <summary>
        /// Each step is done once, in order. A step that throws closes its form so the command can
        /// return, and the exception is then rethrown with its own stack. Run also fails when a
        /// form never shows up.
        /// </summary>
        public static void Run(AcadHost host, string command, params (Type form, Action<Form> step)[] steps)
        {
            int next = 0;
            ExceptionDispatchInfo failure = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // This takes the latest visible form of exactly the step's type; a task dialog
                    // matches only Form.
                    var form = next < steps.Length ? Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType() == steps[next].form) : null;
                    if (form == null)
                        return;
                    // next moves on before the step runs, so later ticks do not start it again.
                    var step = steps[next++].step;
                    // Outside the tick, so that the timer goes on in a dialog that the step opens.
                    form.BeginInvoke((Action)(() =>
                    {
                        try { step(form); }
                        catch (Exception ex) { failure = ExceptionDispatchInfo.Capture(ex); form.Close(); }
                    }));
                };
                timer.Start();
                host.RunCommand(command);
            }
            failure?.Throw();
            Assert.Equal(steps.Length, next);
        }

        // The control of that name on the form.
        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }
    }
}
