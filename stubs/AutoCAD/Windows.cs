// Stand-in for AutoCAD's ribbon, palettes and dialogs (Autodesk.AutoCAD.Ribbon,
// Autodesk.AutoCAD.Windows, Autodesk.Windows, Autodesk.Windows.Forms): a ribbon that can be
// enabled and disabled, command tool tips, task dialogs (a modal form with the instruction, the
// content and a button each for the custom and the common buttons; Show answers the id of the
// button pressed, 2 when the dialog is cancelled), and the scaling of grid columns and image
// lists with their form.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Autodesk.Windows
{
    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    public enum TaskDialogIcon
    {
        None = 0,
        Shield = 65532,
        Information = 65533,
        Error = 65534,
        Warning = 65535
    }

    public class TaskDialogButton
    {
        public TaskDialogButton()
        {
        }

        public TaskDialogButton(int id, string text)
        {
            ButtonId = id;
            ButtonText = text;
        }

        public int ButtonId { get; set; }

        public string ButtonText { get; set; }
    }

    public class TaskDialogButtonCollection : Collection<TaskDialogButton>
    {
    }

    public class TaskDialog
    {
        // The ids that Windows gives the common buttons.
        private static readonly Dictionary<TaskDialogCommonButtons, int> s_commonIds = new Dictionary<TaskDialogCommonButtons, int>
        {
            { TaskDialogCommonButtons.Ok, 1 }, { TaskDialogCommonButtons.Cancel, 2 }, { TaskDialogCommonButtons.Retry, 4 },
            { TaskDialogCommonButtons.Yes, 6 }, { TaskDialogCommonButtons.No, 7 }, { TaskDialogCommonButtons.Close, 8 }
        };

        public string WindowTitle { get; set; }

        public string MainInstruction { get; set; }

        public string ContentText { get; set; }

        public TaskDialogIcon MainIcon { get; set; }

        public TaskDialogCommonButtons CommonButtons { get; set; }

        public TaskDialogButtonCollection Buttons { get; set; } = new TaskDialogButtonCollection();

        public int DefaultButton { get; set; }

        public bool UseCommandLinks { get; set; }

        public bool UseCommandLinksNoIcon { get; set; }

        public bool AllowDialogCancellation { get; set; }

        public int Show() { return Show(null); }

        /// <summary>
        /// Shows a WinForms form in place of the native Windows task dialog, so MainIcon,
        /// UseCommandLinks and UseCommandLinksNoIcon have no effect here, and the common buttons
        /// are labelled with their enum names, such as Ok, rather than with the system's own button
        /// text.
        /// </summary>
        public int Show(IWin32Window owner)
        {
            var buttons = Buttons.Select(b => new TaskDialogButton(b.ButtonId, b.ButtonText.Trim()))
                .Concat(s_commonIds.Where(c => CommonButtons.HasFlag(c.Key)).Select(c => new TaskDialogButton(c.Value, c.Key.ToString()))).ToList();
            var pressed = 2;
            using (var form = new Form { Text = WindowTitle, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                StartPosition = FormStartPosition.CenterParent, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ControlBox = AllowDialogCancellation || buttons.Count == 0 })
            {
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
                layout.Controls.Add(new Label { Text = MainInstruction, AutoSize = true, MaximumSize = new Size(480, 0), Font = new Font(form.Font, FontStyle.Bold) });
                layout.Controls.Add(new Label { Text = ContentText, AutoSize = true, MaximumSize = new Size(480, 0) });
                foreach (var button in buttons)
                {
                    var id = button.ButtonId;
                    var control = new Button { Text = button.ButtonText, AutoSize = true };
                    control.Click += (sender, e) => { pressed = id; form.Close(); };
                    layout.Controls.Add(control);
                    if (id == DefaultButton)
                        form.AcceptButton = control;
                }
                form.Controls.Add(layout);
                form.ShowDialog(owner);
            }
            return pressed;
        }
    }

    public class RibbonControl
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class CommandToolTipContent
    {
        public string Text { get; set; }
    }

    public class CommandToolTip
    {
        public object BasicContent { get; set; }

        public string CommandName { get; set; }

        public string HelpTopic { get; set; }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>
    /// This stub's PaletteSet is empty, whereas AutoCAD's PaletteSet is a dockable palette window
    /// with its own members.
    /// </summary>
    public class PaletteSet
    {
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    public class RibbonPaletteSet : Autodesk.AutoCAD.Windows.PaletteSet
    {
        public Autodesk.Windows.RibbonControl RibbonControl { get; } = new Autodesk.Windows.RibbonControl();
    }

    public static class RibbonServices
    {
        /// <summary>
        /// This stub always returns the same instance, whereas AutoCAD gives null until the ribbon
        /// has been created.
        /// </summary>
        public static RibbonPaletteSet RibbonPaletteSet { get; } = new RibbonPaletteSet();
    }
}

namespace Autodesk.Windows.Forms
{
    // The grids and image lists of a form that scale with it.
    public static class ContainerExtensions
    {
        internal static readonly ConditionalWeakTable<Control, List<Action<SizeF>>> Scalers = new ConditionalWeakTable<Control, List<Action<SizeF>>>();

        internal static void Register(Control container, Action<SizeF> scale)
        {
            Scalers.GetOrCreateValue(container).Add(scale);
        }

        // Scales what was registered with the container by the factor of its own scaling.
        public static void OnScaleControl(this Control container, SizeF factor)
        {
            List<Action<SizeF>> scalers;
            if (Scalers.TryGetValue(container, out scalers))
                foreach (var scale in scalers)
                    scale(factor);
        }
    }

    public static class DataGridViewExtensions
    {
        public static void EnableAutoScaleColumnWidth(this DataGridView grid, Control container)
        {
            ContainerExtensions.Register(container, factor =>
            {
                foreach (DataGridViewColumn column in grid.Columns)
                    column.Width = (int)Math.Round(column.Width * factor.Width);
            });
        }
    }

    public static class ImageListExtensions
    {
        public static void EnableAutoScale(this ImageList images, Control container)
        {
            ContainerExtensions.Register(container, factor =>
                images.ImageSize = new Size((int)Math.Round(images.ImageSize.Width * factor.Width), (int)Math.Round(images.ImageSize.Height * factor.Height)));
        }
    }
}
