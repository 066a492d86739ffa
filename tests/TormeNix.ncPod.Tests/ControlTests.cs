/*
 * Drives the library's Windows Forms controls and its log from code, the way the user and the
 * window system would. The constructor connects the device, and Dispose closes the form every test
 * shares. show adds a control to that form, shows the form and pumps messages so that handles
 * exist and handlers run. raise uses reflection to call a protected On method, simulating mouse,
 * key and double-click input.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TormeNix.ncPod;
using Xunit;

namespace TormeNix.ncPod.Tests
{
    public class ControlTests : IDisposable
    {
        readonly Form form = new Form();

        public ControlTests()
        {
            Device.Connect();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Raises a control's protected event method, as the window system would.
        /// </summary>
        static void raise(Control control, string method, EventArgs e)
        {
            // The overload is chosen by the runtime type of e; if no such method is found,
            // GetMethod returns null and Invoke then throws.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        T show<T>(T control) where T : Control
        {
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return control;
        }

        [Fact]
        public void CommandButtonClickRunsItsCommandAndFollowsReadiness()
        {
            // With TextCopiedFromCommandText set, the button text follows the name of the assigned
            // command, and Enabled follows the command's readiness, so disconnecting disables the
            // button.
            CommandButton button = show(new CommandButton { TextCopiedFromCommandText = true });
            button.Command = new SetOutputPins { Mask = 0x20, Pins = 0x20 };
            Assert.Equal("SetOutputPins", button.Text);
            Assert.True(button.Enabled);
            button.PerformClick();
            Assert.Equal(0x20, ncPod.Status.outio);

            ncPod.Disconnect();
            Assert.False(button.Enabled);
        }

        [Fact]
        public void CommandButtonRunsAMomentaryCommandWhileItIsPressed()
        {
            CommandButton button = show(new CommandButton());
            button.Command = new JogUsingMachineDefinition { Axis = AxisEnum.Y };
            MouseEventArgs left = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
            // A click alone must not start the momentary jog; only the raised mouse down and mouse
            // up start and stop it, and the Y position after about 100 ms has to lie between 100
            // and 157480 steps.
            button.PerformClick();
            Assert.True(ncPod.Status.IsIdle);

            raise(button, "OnMouseDown", left);
            Assert.True(ncPod.Status.IsMotionInProgress);
            Assert.True(button.Enabled);
            Device.Wait(100);
            raise(button, "OnMouseUp", left);
            Assert.True(ncPod.Status.IsIdle);
            Assert.InRange(Device.Positions[1], 100, 157480);
            Assert.True(button.Enabled);
        }

        [Fact]
        public void OutputCheckBoxSetsAndClearsTheMaskedPins()
        {
            OutputCheckBox checkBox = show(new OutputCheckBox { Mask = 0x40 });
            Assert.True(checkBox.Enabled);
            // Checking sets only the bits in Mask and unchecking clears them again, as read back
            // from the status output word.
            checkBox.Checked = true;
            Assert.Equal(0x40, ncPod.Status.outio);
            checkBox.Checked = false;
            Assert.Equal(0, ncPod.Status.outio);
        }

        [Fact]
        public void LogPanelShowsNewestFirstAndDoubleClickClears()
        {
            LogPanel panel = show(new LogPanel());
            ListBox list = (ListBox)panel.Controls[0];
            ncPod.Log.add("first entry");
            ncPod.Log.add("second entry");
            // The newest entry is listed first; a double click empties the list, and later entries
            // still appear.
            Assert.EndsWith("second entry", list.Items[0].ToString());
            Assert.EndsWith("first entry", list.Items[1].ToString());

            raise(list, "OnDoubleClick", EventArgs.Empty);
            Assert.Empty(list.Items);
            ncPod.Log.add("third entry");
            Assert.Single(list.Items);
        }

        [Fact]
        public void LogWritesContextHeadersOnlyWhenUsedAndKeepsTheLast1000Entries()
        {
            Log log = new Log();
            log.context("empty", delegate() { });
            log.context("outer", delegate() { log.context("inner", delegate() { log.add("inside"); }); });
            // The empty context writes nothing, so outer gets context 0, and each nesting level
            // adds one star. These three entries plus the 1500 added below make 1503, so keeping
            // the last 1000 leaves serial numbers 503 to 1502, and ToString begins with the newest
            // entry, 1499.
            Assert.Equal(new[] { "          Context 0 outer", "*         Context 1 inner", "**        inside" },
                log.copyFrom(0).Select(entry => entry.ToString()));

            for (int i = 0; i < 1500; i++) log.add(i);
            LogEntry[] entries = log.copyFrom(0);
            Assert.Equal(1000, entries.Length);
            Assert.Equal(503, entries[0].SerialNumber);
            Assert.StartsWith("          1499", log.ToString());
        }

        [Fact]
        public void ControlDOnTheHostFormOpensOneLogWindow()
        {
            show(new Button());
            DebugForm.ShowInstanceOnControlD(form);
            raise(form, "OnKeyPress", new KeyPressEventArgs('d'));
            Assert.Empty(Application.OpenForms.OfType<DebugForm>());
            // (char)4 is the character that Ctrl+D produces; a plain d opens nothing, and pressing
            // Ctrl+D twice still leaves only one DebugForm.
            raise(form, "OnKeyPress", new KeyPressEventArgs((char)4));
            raise(form, "OnKeyPress", new KeyPressEventArgs((char)4));
            DebugForm debugForm = Application.OpenForms.OfType<DebugForm>().Single();
            debugForm.Close();
        }

        [Fact]
        public void CommandConverterCreatesACommandByNameAndListsThem()
        {
            TypeConverter converter = TypeDescriptor.GetProperties(typeof(CommandButton))["Command"].Converter;
            Assert.IsType<MoveStop>(converter.ConvertFrom("MoveStop"));

            string[] names = converter.GetStandardValues().Cast<string>().ToArray();
            // The names come back in ordinal order, without the base name Command, and each name
            // converts into a new command object.
            Assert.Equal(27, names.Length);
            Assert.Equal(names.OrderBy(name => name, StringComparer.Ordinal), names);
            Assert.Contains("CompileGCode", names);
            Assert.DoesNotContain("Command", names);
        }
    }
}
