/*
 * Drives real modal dialogs. WhenShown starts a WinForms timer and calls the showing method. On
 * each tick the timer looks for a visible form of the wanted type, then stops and closes that form
 * by setting its DialogResult. All walks the control tree, so assertions can find labels, buttons,
 * picture boxes and link labels at any depth. The tests cover the paste-buffer message, every
 * KSMessageBox.Show overload, the exception dialog, and ObjAsyncLoaderTemplate completing in the
 * background with data or with an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjectsManagers;
using Allabex.MsgBox;
using Xunit;

namespace Allabex.Tests
{
    /// <summary>
    /// Окна под Xvfb: тест находит открытое окно по таймеру, смотрит его и закрывает.
    /// </summary>
    public class WinFormsTests : DirectModeTest
    {
        private static IEnumerable<Control> All(Control parent)
        {
            // Depth-first: each control comes before its children, and the recursion goes through
            // every nested container.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>
        /// show runs a modal loop that keeps the timer ticking on this same thread, so act runs
        /// inside that loop and its result ends the dialog. Returns the form that was found, or
        /// null if none was ever shown, and passes back what show returned through result.
        /// </summary>
        private static T WhenShown<T>(Func<DialogResult> show, Func<T, DialogResult> act, out DialogResult result) where T : Form
        {
            T shown = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                shown = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (shown == null)
                    return;
                // Stops the timer before acting, so a later tick cannot act again or close another
                // form.
                timer.Stop();
                shown.DialogResult = act(shown);
            };
            timer.Start();
            // Blocks until the tick handler closes the dialog.
            result = show();
            timer.Dispose();
            return shown;
        }

        [Fact]
        public void PastingShowsAMessageAndEmptiesTheBufferWhichHidesPaste()
        {
            TreeController tree = new TreeController();
            tree.ConfigureTreeHelper(a => new Leaf("", "Навигатор"), CommandArgumentsBuilder.Create(false));
            // Filter returns false for this paste leaf while the buffer is empty and true once a
            // node has been copied.
            ILeaf paste = new Leaf("NODE_PASTE ", "Вставить");
            Assert.False(tree.Filter(paste));

            tree.CopyNavigatorNode(new Leaf("1", "Договоры"));
            Assert.True(tree.Filter(paste));
            DialogResult result;
            // Pasting shows a message box. After OK is pressed, the buffer must be empty and the
            // paste leaf hidden again.
            Form box = WhenShown<Form>(() => { tree.PasteNavigatorNode(new Leaf("2", "Архив")); return DialogResult.OK; }, f => DialogResult.OK, out result);

            Assert.Equal("Сообщение", box.Text);
            Assert.Empty(tree.Buffer);
            Assert.False(tree.Filter(paste));
        }

        /// <summary>
        /// Bundles one overload call with the caption, icon and buttons its dialog is expected to
        /// show.
        /// </summary>
        private static Tuple<Func<DialogResult>, string, MessageBoxIcon, MessageBoxButtons> Form(Func<DialogResult> show, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            return Tuple.Create(show, caption, icon, buttons);
        }

        [Fact]
        public void EveryShowFormShowsMessageCaptionIconAndButtonsAndReturnsThePressedOne()
        {
            // Mono берёт имя продукта из вызывающей сборки - библиотеки MsgBox.
            string product = typeof(KSMessageBox).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false).Cast<System.Reflection.AssemblyProductAttribute>().Single().Product;
            // Without a caption, the title is the product name and a space. With a caption, the
            // (text, caption) overload joins them with a space, while every overload that also
            // takes an owner, icon or buttons joins them with ": ".
            var forms = new List<Tuple<Func<DialogResult>, string, MessageBoxIcon, MessageBoxButtons>>
            {
                Form(() => KSMessageBox.Show("Текст"), product + " ", MessageBoxIcon.None, MessageBoxButtons.OK),
                Form(() => KSMessageBox.Show("Текст", "Заголовок"), product + " Заголовок", MessageBoxIcon.None, MessageBoxButtons.OK),
                Form(() => KSMessageBox.Show("Текст", MessageBoxIcon.Warning), product + " ", MessageBoxIcon.Warning, MessageBoxButtons.OK),
                Form(() => KSMessageBox.Show("Текст", "Заголовок", MessageBoxIcon.Error), product + ": Заголовок", MessageBoxIcon.Error, MessageBoxButtons.OK),
                Form(() => KSMessageBox.Show("Текст", MessageBoxButtons.YesNo), product + " ", MessageBoxIcon.None, MessageBoxButtons.YesNo),
                Form(() => KSMessageBox.Show("Текст", "Заголовок", MessageBoxButtons.OKCancel), product + ": Заголовок", MessageBoxIcon.None, MessageBoxButtons.OKCancel),
                Form(() => KSMessageBox.Show("Текст", MessageBoxIcon.Question, MessageBoxButtons.YesNoCancel), product + " ", MessageBoxIcon.Question, MessageBoxButtons.YesNoCancel),
                Form(() => KSMessageBox.Show("Текст", "Заголовок", MessageBoxButtons.RetryCancel, MessageBoxIcon.Information), product + ": Заголовок", MessageBoxIcon.Information, MessageBoxButtons.RetryCancel),
                Form(() => KSMessageBox.Show((IWin32Window)null, "Текст"), product + " ", MessageBoxIcon.None, MessageBoxButtons.OK),
                Form(() => KSMessageBox.Show((IWin32Window)null, "Текст", "Заголовок"), product + ": Заголовок", MessageBoxIcon.None, MessageBoxButtons.OK),
                Form(() => KSMessageBox.Show((IWin32Window)null, "Текст", MessageBoxIcon.Warning), product + " ", MessageBoxIcon.Warning, MessageBoxButtons.OK),
                Form(() => KSMessageBox.Show((IWin32Window)null, "Текст", "Заголовок", MessageBoxIcon.Error), product + ": Заголовок", MessageBoxIcon.Error, MessageBoxButtons.OK),
                Form(() => KSMessageBox.Show((IWin32Window)null, "Текст", MessageBoxButtons.AbortRetryIgnore), product + " ", MessageBoxIcon.None, MessageBoxButtons.AbortRetryIgnore),
                Form(() => KSMessageBox.Show((IWin32Window)null, "Текст", "Заголовок", MessageBoxButtons.YesNo), product + ": Заголовок", MessageBoxIcon.None, MessageBoxButtons.YesNo),
                Form(() => KSMessageBox.Show((IWin32Window)null, "Текст", MessageBoxIcon.Question, MessageBoxButtons.OKCancel), product + " ", MessageBoxIcon.Question, MessageBoxButtons.OKCancel),
                Form(() => KSMessageBox.Show((IWin32Window)null, "Текст", "Заголовок", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning), product + ": Заголовок", MessageBoxIcon.Warning, MessageBoxButtons.YesNoCancel),
            };

            foreach (var form in forms)
            {
                DialogResult result;
                Button pressed = null;
                KSMessageBoxForm box = WhenShown<KSMessageBoxForm>(form.Item1, f =>
                {
                    // Presses the last button found in the tree; its DialogResult must be what
                    // Show returns.
                    pressed = All(f).OfType<Button>().Last();
                    return pressed.DialogResult;
                }, out result);

                Assert.Equal(form.Item2, box.Text);
                Assert.Contains("Текст", All(box).OfType<Label>().Select(l => l.Text));
                // A picture box must be present exactly when an icon other than None was
                // requested.
                Assert.Equal(form.Item3 != MessageBoxIcon.None, All(box).OfType<PictureBox>().Any());
                Assert.Equal(form.Item4, box.buttons);
                // Expected button count: one for OK, three for YesNoCancel and AbortRetryIgnore,
                // and two for every other choice.
                int buttons = form.Item4 == MessageBoxButtons.OK ? 1 : (form.Item4 == MessageBoxButtons.YesNoCancel || form.Item4 == MessageBoxButtons.AbortRetryIgnore ? 3 : 2);
                Assert.Equal(buttons, All(box).OfType<Button>().Count());
                Assert.Equal(pressed.DialogResult, result);
            }
        }

        [Fact]
        public void ExceptionDialogShowsTheMessageTheExceptionAndAMailtoLink()
        {
            // Static support address used for the mailto link; it stays set for later tests in the
            // process.
            KSMessageBox.EmailAdress = "support@allabex.example";
            Exception error = new InvalidOperationException("Сбой сохранения");
            foreach (Func<DialogResult> show in new Func<DialogResult>[] { () => KSMessageBox.Show(error, null), () => KSMessageBox.Show("Документ не сохранён", error, null) })
            {
                DialogResult result;
                KSExMessageBoxForm box = WhenShown<KSExMessageBoxForm>(show, f => DialogResult.OK, out result);

                Assert.Equal(DialogResult.OK, result);
                // The message label must show box.Message, or the exception's own message when
                // box.Message is null.
                Assert.Contains(box.Message ?? "Сбой сохранения", All(box).OfType<Label>().Where(l => !(l is LinkLabel)).Select(l => l.Text));
                // The single text box holds the exception text, including its type name.
                Assert.Contains("InvalidOperationException", All(box).OfType<TextBox>().Single().Text);
                Assert.Equal("mailto:support@allabex.example", All(box).OfType<LinkLabel>().Single().Links[0].LinkData);
            }
        }

        private class JoiningLoader : ObjAsyncLoaderTemplate
        {
            public JoiningLoader(object[] args) : base(args)
            {
            }

            /// <summary>
            /// Joins whether it is running on a thread-pool thread with the arguments, for example
            /// "True:a,1"; with no arguments it throws instead.
            /// </summary>
            protected override object LoadDataProc(params object[] args)
            {
                if (args.Length == 0)
                    throw new InvalidOperationException("Нет аргументов");
                return Thread.CurrentThread.IsThreadPoolThread + ":" + string.Join(",", args);
            }
        }

        [Fact]
        public void LoaderRunsInTheBackgroundWithTheConstructorsArguments()
        {
            // Clears any synchronization context, such as one WinForms installs on a thread that
            // has created controls, because this thread then blocks in WaitOne and pumps no
            // messages.
            SynchronizationContext.SetSynchronizationContext(null);
            ManualResetEvent completed = new ManualResetEvent(false);
            JoiningLoader loader = new JoiningLoader(new object[] { "a", 1 });
            loader.QueryComplete += (s, e) => completed.Set();
            loader.StartQuery();

            // Waits up to ten seconds. The leading True in Data shows that the load ran on a pool
            // thread with the constructor's arguments.
            Assert.True(completed.WaitOne(10000));
            Assert.Equal("True:a,1", loader.Data);
        }

        [Fact]
        public void AFailedLoadCompletesWithItsErrorAndDataThrowsIt()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            ManualResetEvent completed = new ManualResetEvent(false);
            EventArgs completion = null;
            // The empty argument array makes LoadDataProc throw on the background thread.
            JoiningLoader loader = new JoiningLoader(new object[0]);
            loader.QueryComplete += (s, e) => { completion = e; completed.Set(); };
            loader.StartQuery();

            Assert.True(completed.WaitOne(10000));
            // The completion event carries the error in AsyncCompletedEventArgs, and reading Data
            // then throws an exception whose innermost cause is that same error.
            Assert.IsType<InvalidOperationException>(((System.ComponentModel.AsyncCompletedEventArgs)completion).Error);
            Exception error = Assert.ThrowsAny<Exception>(() => loader.Data);
            Assert.IsType<InvalidOperationException>(error.GetBaseException());
        }
    }
}
