using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The stand-in unit is one per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Chooses the stand-in unit: each call names a fresh unit file, so the unit starts in factory
/// state.
/// </summary>
static class Unit
{
    public static string Use(int product, string firmware = "001.002.003.004", string hardware = "2", int layout = 2, string netinfo = "")
    {
        string folder = Path.Combine(Path.GetTempPath(), "hidunit-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "unit");
        File.WriteAllText(file, "product=" + product + "\nfirmware=" + firmware + "\nhardware=" + hardware + "\nlayout=" + layout + "\nnetinfo=" + netinfo + "\n");
        Environment.SetEnvironmentVariable("HIDUNIT", file);
        return file;
    }

    public static void None()
    {
        Environment.SetEnvironmentVariable("HIDUNIT", Path.Combine(Path.GetTempPath(), "hidunit-none"));
    }
}

/// <summary>
/// Reaches the private parts of the forms, and closes the windows that a call opens.
/// </summary>
static class Ui
{
    static MemberInfo Find(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            MemberInfo[] found = type.GetMember(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (found.Length > 0)
            {
                return found[0];
            }
        }
        throw new MissingMemberException(name);
    }

    public static T Field<T>(object owner, string name)
    {
        return (T)((FieldInfo)Find(owner.GetType(), name)).GetValue(owner);
    }

    public static string Text(object owner, string control)
    {
        return Field<Control>(owner, control).Text.TrimEnd('\0');
    }

    public static object Call(object owner, string method, params object[] args)
    {
        try
        {
            return ((MethodInfo)Find(owner.GetType(), method)).Invoke(owner, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }

    /// <summary>
    /// Runs action while a watcher closes every window of the given kind that opens, on
    /// whichever thread shows it. Returns the windows closed.
    /// </summary>
    public static List<Form> Closing(string kind, Action action)
    {
        List<Form> closed = new List<Form>();
        bool done = false;
        Thread watcher = new Thread(() =>
        {
            while (!Volatile.Read(ref done))
            {
                Thread.Sleep(50);
                try
                {
                    foreach (Form form in new List<Form>(EnumerateOpenForms()))
                    {
                        if (form.GetType().Name == kind && form.IsHandleCreated && !closed.Contains(form))
                        {
                            lock (closed)
                            {
                                closed.Add(form);
                            }
                            form.BeginInvoke(new MethodInvoker(form.Close));
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // The list of open windows changed while it was read; look again.
                }
            }
        });
        watcher.IsBackground = true;
        watcher.Start();
        try
        {
            action();
        }
        finally
        {
            Volatile.Write(ref done, true);
            watcher.Join();
        }
        return closed;
    }

    static IEnumerable<Form> EnumerateOpenForms()
    {
        foreach (Form form in Application.OpenForms)
        {
            yield return form;
        }
    }

    /// <summary>
    /// The text of a message box that Closing closed (Mono's message box keeps it there).
    /// </summary>
    public static string BoxText(Form box)
    {
        return Field<string>(box, "msgbox_text");
    }

    /// <summary>
    /// Lets the forms of this thread handle their queued messages for a while.
    /// </summary>
    public static void Pump(Func<bool> until)
    {
        for (int i = 0; i < 100 && !until(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }
}
