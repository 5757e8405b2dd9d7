/*
 * Runs test bodies on one background STA thread fed from a queue, so every form and Timer a test
 * makes lives on that thread and its messages are pumped there. Run blocks the test thread until
 * its body ends and rethrows the body's exception. Start, Pump and CloseMessageBox pump the
 * calling thread's messages, so they work inside such a body. Reflection reaches non-public
 * members of the program and of Mono's WinForms.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace View.Tests
{
    /// <summary>
    /// Runs test bodies on one UI thread, as the program's own, and drives Form1 as the window system would.
    /// </summary>
    static class Ui
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Ui()
        {
            // The queue is never completed, so this thread serves every Run, in order, for the
            // life of the process.
            Thread t = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) { a(); } });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // done is set even when body throws, so Run never waits on a failed body.
            work.Add(() => { try { body(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            // After two minutes the body keeps running, and later Runs queue behind it.
            if (!done.Wait(TimeSpan.FromMinutes(2))) { throw new TimeoutException("UI thread hangs"); }
            // Capture keeps the body's own stack trace when rethrowing on the test thread.
            if (error != null) { ExceptionDispatchInfo.Capture(error).Throw(); }
        }

        /// <summary>Starts the viewer as Program.Main does with these arguments and waits for its first load.</summary>
        public static Form1 Start(params string[] args)
        {
            typeof(Program).GetProperty("Args", Any).SetValue(null, args);
            Form1 form = new Form1();
            form.Show();
            // Pump gives up after its default 10 seconds without throwing, so a failed load still
            // returns the form.
            Pump(() => Scene(form).IsTextureCreated);
            return form;
        }

        public static PhotoViewScene Scene(Form1 form) { return (PhotoViewScene)form.RenderingScene; }

        public static void Pump(Func<bool> until, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do { Application.DoEvents(); Thread.Sleep(5); } while (!until() && DateTime.Now < end);
        }

        /// <summary>Calls a method (public or not) by name, e.g. a form's OnKeyDown.</summary>
        public static object Call(object target, string name, params object[] args)
        {
            // A Type as target calls a static method, with a null instance.
            Type t = target as Type ?? target.GetType();
            for (; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
                {
                    // Only name and argument count are matched; walking from the most derived
                    // type, an override is found before the method it overrides.
                    if (m.Name == name && m.GetParameters().Length == args.Length)
                    {
                        try { return m.Invoke(target is Type ? null : target, args); }
                        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    }
                }
            }
            throw new MissingMethodException(name);
        }

        public static T Get<T>(object target, string field)
        {
            // A private field is found only on its declaring type, hence the walk up the
            // hierarchy.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Any);
                if (f != null) { return (T)f.GetValue(target); }
            }
            throw new MissingFieldException(field);
        }

        /// <summary>Sets the mouse buttons that Control.MouseButtons reports, as if they were held.</summary>
        public static void Hold(MouseButtons buttons)
        {
            // MouseState is a static field of Mono's X11 backend class.
            typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("MouseState", Any).SetValue(null, buttons);
        }

        /// <summary>Runs action; a message box it shows is closed, and its text returned (null when none).</summary>
        public static string CloseMessageBox(Action action)
        {
            string text = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            // This Timer ticks on the UI thread, and the message box's modal loop dispatches its
            // ticks while action waits in it.
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name == "MessageBoxForm") { text = Get<string>(f, "msgbox_text"); f.Close(); break; }
                }
            };
            timer.Start();
            // Disposing stops the timer, so it cannot close a later box.
            try { action(); } finally { timer.Dispose(); }
            return text;
        }
    }
}
