using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using Client.Helpers;
using Xunit;
using Xunit.Abstractions;

namespace RemoteDesktopManager.Tests.Client
{
    // Every Glade layout that the program loads through BuilderHelper.CreateBuilder must hold, with a fitting GTK type,
    // each widget that the classes loading it bind ([Builder.Object] fields) or look up (builder.GetObject("…")), and
    // its signals must reach handlers of those classes. Which class loads which layout is read from the program's IL:
    // a `ldstr "<name>"` right before a call of CreateBuilder.
    public class LayoutTests
    {
        private static readonly Assembly Program = typeof(BuilderHelper).Assembly;
        private static readonly MethodInfo CreateBuilderMethod = typeof(BuilderHelper).GetMethod(nameof(BuilderHelper.CreateBuilder));
        /// <summary>
        /// Keyed by OpCode.Value, where two-byte opcodes are negative shorts: the bytes 0xFE 0x01
        /// give (short)0xFE01, which is -511.
        /// </summary>
        private static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null))
            .ToDictionary(o => o.Value);

        private readonly ITestOutputHelper output;

        public LayoutTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        private sealed class Lookup
        {
            public string Id;
            public Type Cast;       // type the code casts the looked-up object to (null: none)
            public bool TakesHandle; // `GetObject(id).Handle` passed to the base constructor of the class (its root)
        }

        private sealed class Loader
        {
            public readonly HashSet<string> Names = new HashSet<string>();
            public readonly List<Lookup> Lookups = new List<Lookup>();
        }

        [Fact]
        public void EveryLayoutHoldsTheWidgetsItsClassesBind()
        {
            // Guards against the IL scan finding nothing, which would make every later check pass
            // without checking anything.
            Dictionary<Type, Loader> loaders = FindLoaders();
            Assert.NotEmpty(loaders);

            // The display must come first, because GTK initialisation opens it.
            Display.Ensure();
            GtkInit.Ensure();
            var problems = new List<string>();
            int checkedFields = 0;

            foreach (var pair in loaders.OrderBy(p => p.Key.FullName))
            {
                Type type = pair.Key;
                Loader loader = pair.Value;
                var builders = new Dictionary<string, Gtk.Builder>();
                foreach (string name in loader.Names.OrderBy(n => n))
                {
                    // Cleared before each load so that a GTK message is reported against the
                    // layout that caused it.
                    GtkLog.Messages.Clear();
                    try
                    {
                        builders[name] = BuilderHelper.CreateBuilder(name);
                    }
                    catch (Exception e)
                    {
                        problems.Add($"{name} ({type.FullName}): does not load: {Unwrap(e).Message}");
                    }
                    // Collected even after a failed load, since GTK may have logged why it failed.
                    problems.AddRange(GtkLog.Messages.Select(m => $"{name}: GTK says: {m}"));
                }
                // A class whose layouts all failed has nothing to check against; its load failures
                // are already recorded.
                if (builders.Count == 0)
                    continue;
                string names = string.Join(", ", builders.Keys);

                // The class, its bases up to the first one that loads its own layout, and the subclasses that
                // load none themselves: Autoconnect(this) binds the fields of the whole runtime type.
                var bound = new List<Type>();
                // The class itself always counts. The walk stops at the first base that loads a
                // layout of its own, whose fields are checked against that layout instead.
                for (Type t = type; t != null && t != typeof(object) && (t == type || !loaders.ContainsKey(t)); t = t.BaseType)
                    bound.Add(t);
                // A subclass counts only when no class between it and this one loads a layout of
                // its own.
                IEnumerable<Type> subclasses = SafeTypes().Where(t => t != type && type.IsAssignableFrom(t) && !HasLoaderBetween(t, type, loaders));
                foreach (Type sub in subclasses)
                    for (Type t = sub; t != type; t = t.BaseType)
                        if (!bound.Contains(t))
                            bound.Add(t);

                foreach (FieldInfo field in bound.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    var attribute = field.GetCustomAttributes(typeof(Gtk.Builder.ObjectAttribute), false).Cast<Gtk.Builder.ObjectAttribute>().FirstOrDefault();
                    if (attribute == null)
                        continue;
                    checkedFields++;
                    // The builder id is the attribute's name when one is given, else the field
                    // name.
                    string id = attribute.Specified ? attribute.Name : field.Name;
                    CheckObject(problems, builders, names, field.DeclaringType, id, field.FieldType, "field");
                }

                // A store that the class fills must be shown by some widget of the layout (or handed to one in code).
                HashSet<IntPtr> shown = ShownModels(builders.Values);
                foreach (FieldInfo field in bound.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    var attribute = field.GetCustomAttributes(typeof(Gtk.Builder.ObjectAttribute), false).Cast<Gtk.Builder.ObjectAttribute>().FirstOrDefault();
                    // Stores handed to a view in code need no widget of the layout to show them.
                    if (attribute == null || !FilledStores.Contains(field) || StoresGivenInCode.Contains(field))
                        continue;
                    string id = attribute.Specified ? attribute.Name : field.Name;
                    GLib.Object store = builders.Values.Select(b => b.GetObject(id)).FirstOrDefault(o => o != null);
                    // A store that no layout holds is skipped here, because the first loop already
                    // reported it as missing.
                    if (store != null && !shown.Contains(store.Handle))
                        problems.Add($"{names} ({field.DeclaringType.FullName}): store '{id}' is filled by the class but no widget of the layout shows it");
                }

                foreach (Lookup lookup in loader.Lookups)
                {
                    CheckObject(problems, builders, names, type, lookup.Id, lookup.Cast, lookup.TakesHandle ? "root" : "lookup");
                }

                // Signals: Autoconnect on an instance that no constructor ran looks up every handler by name and
                // binds every field, as the class's own Autoconnect(this) does. A handler it cannot find is
                // raised in GTK's callback: the program would stop there, here it is recorded.
                foreach (Type concrete in new[] { type }.Concat(subclasses).Where(t => !t.IsAbstract && !t.ContainsGenericParameters))
                {
                    foreach (string name in builders.Keys)
                    {
                        var raised = new List<Exception>();
                        GLib.UnhandledExceptionHandler catcher = args =>
                        {
                            raised.Add(args.ExceptionObject as Exception);
                            // Keeps the process alive after a handler exception in a GTK callback,
                            // so that it can be recorded.
                            args.ExitApplication = false;
                        };
                        GLib.ExceptionManager.UnhandledException += catcher;
                        try
                        {
                            // No constructor runs, so creating the object has no side effects;
                            // Autoconnect only needs its runtime type and fields.
                            object target = FormatterServices.GetUninitializedObject(concrete);
                            BuilderHelper.CreateBuilder(name).Autoconnect(target);
                        }
                        catch (Exception e)
                        {
                            raised.Add(e);
                        }
                        finally
                        {
                            // Removed in finally so that the catcher never records exceptions from
                            // the next layout or class.
                            GLib.ExceptionManager.UnhandledException -= catcher;
                        }
                        problems.AddRange(raised.Select(e => $"{name} ({concrete.FullName}): Autoconnect: {Describe(Unwrap(e))}"));
                    }
                }
            }

            // Classes that bind widgets but load no layout themselves nor inherit one: nothing could check them.
            foreach (Type type in SafeTypes().Where(t => !t.IsDefined(typeof(CompilerGeneratedAttribute), false)))
            {
                bool binds = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Any(f => f.IsDefined(typeof(Gtk.Builder.ObjectAttribute), false));
                // A class is covered when it loads a layout, derives from a class that loads one,
                // or is a base of one.
                if (binds && !loaders.Keys.Any(l => l.IsAssignableFrom(type) || type.IsAssignableFrom(l)))
                    problems.Add($"{type.FullName}: binds widgets but no layout is loaded for it");
            }

            output.WriteLine($"{loaders.Count} classes load {loaders.Values.SelectMany(l => l.Names).Distinct().Count()} layouts; {checkedFields} bound fields checked.");
            foreach (string problem in problems)
                output.WriteLine(problem);
            Assert.True(problems.Count == 0, $"{problems.Count} layout problems:\n" + string.Join("\n", problems));
        }

        /// <summary>
        /// The id is searched in every layout the class loads, and the first builder that has it
        /// wins. When wanted is null, only presence is checked.
        /// </summary>
        private static void CheckObject(List<string> problems, Dictionary<string, Gtk.Builder> builders, string names, Type owner, string id, Type wanted, string kind)
        {
            GLib.Object found = null;
            foreach (Gtk.Builder builder in builders.Values)
            {
                found = builder.GetObject(id);
                if (found != null)
                    break;
            }
            if (found == null)
            {
                problems.Add($"{names} ({owner.FullName}): {kind} '{id}' missing" + (wanted != null ? $" (wants {wanted.FullName})" : ""));
                return;
            }
            if (wanted != null && !wanted.IsInstanceOfType(found))
                problems.Add($"{names} ({owner.FullName}): {kind} '{id}' is {found.GetType().FullName}, wants {wanted.FullName}");
        }

        private static string Describe(Exception e)
        {
            if (e is Gtk.Builder.HandlerNotFoundException h)
                return $"no handler {h.HandlerName} for signal {h.SignalName} ({h.DelegateType?.Name})";
            return e.GetType().Name + ": " + e.Message;
        }

        private static Exception Unwrap(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            return e;
        }

        /// <summary>
        /// Returns the first type in the Gtk namespace up the base chain, for example Gtk.Dialog
        /// for a class derived from it. It falls back to GLib.Object when there is none.
        /// </summary>
        private static Type NearestGtkType(Type type)
        {
            Type t = type;
            while (t != null && t.Namespace != "Gtk")
                t = t.BaseType;
            return t ?? typeof(GLib.Object);
        }

        /// <summary>
        /// The sub class itself counts as being between; the ancestor does not.
        /// </summary>
        private static bool HasLoaderBetween(Type sub, Type ancestor, Dictionary<Type, Loader> loaders)
        {
            for (Type t = sub; t != null && t != ancestor; t = t.BaseType)
                if (loaders.ContainsKey(t))
                    return true;
            return false;
        }

        private static Type[] types;

        private static Type[] SafeTypes()
        {
            if (types == null)
            {
                try
                {
                    types = Program.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // When some types fail to load, the ones that did load are still checked.
                    types = e.Types.Where(t => t != null).ToArray();
                }
            }
            return types;
        }

        // Which class loads which layout, and what else it looks up by id, read from the IL of all its methods
        // (lambdas and iterators count for the class that holds them).
        private static Dictionary<Type, Loader> FindLoaders()
        {
            var loaders = new Dictionary<Type, Loader>();
            var lookups = new Dictionary<Type, List<Lookup>>();
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type type in SafeTypes())
            {
                Type owner = type;
                // A lambda's closure or an iterator is credited to the outermost non-generated
                // class that declares it.
                while (owner.DeclaringType != null && owner.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    owner = owner.DeclaringType;

                // DeclaredOnly means an inherited method is scanned once, for the type that
                // declares it.
                IEnumerable<MethodBase> methods = type.GetMethods(all).Cast<MethodBase>().Concat(type.GetConstructors(all));
                foreach (MethodBase method in methods)
                {
                    List<(OpCode op, int token)> il;
                    try
                    {
                        // Abstract and extern methods have no body.
                        byte[] body = method.GetMethodBody()?.GetILAsByteArray();
                        if (body == null)
                            continue;
                        il = Decode(body);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    NoteStoreUses(method, il);

                    // Stops one short of the end, because every match needs the call right after
                    // the ldstr.
                    for (int i = 0; i + 1 < il.Count; i++)
                    {
                        if (il[i].op != OpCodes.Ldstr)
                            continue;
                        // Only a literal passed directly as the call's single argument is seen; a
                        // name held in a variable or built at runtime is not.
                        MethodBase callee = il[i + 1].op.OperandType == OperandType.InlineMethod ? Resolve(method, il[i + 1].token) : null;
                        if (callee == null)
                            continue;
                        string text = method.Module.ResolveString(il[i].token);
                        if (callee == CreateBuilderMethod)
                        {
                            // Keyed by owner, so the layouts loaded in a lambda belong to the
                            // class holding it.
                            if (!loaders.TryGetValue(owner, out Loader loader))
                                loaders[owner] = loader = new Loader();
                            loader.Names.Add(text);
                        }
                        else if (callee.DeclaringType == typeof(Gtk.Builder) && (callee.Name == "GetObject" || callee.Name == "GetRawObject"))
                        {
                            var lookup = new Lookup { Id = text };
                            // Looks at the instruction right after the GetObject call: a cast, or
                            // a read of Handle.
                            if (i + 2 < il.Count)
                            {
                                var next = il[i + 2];
                                if (next.op == OpCodes.Castclass || next.op == OpCodes.Isinst)
                                {
                                    // If the type cannot be resolved, Cast stays null and only the
                                    // id's presence is checked.
                                    try { lookup.Cast = method.Module.ResolveType(next.token, GenericArgs(method.DeclaringType), GenericArgs(method)); }
                                    catch (Exception) { }
                                }
                                else if (next.op.OperandType == OperandType.InlineMethod && Resolve(method, next.token) is MethodBase m && m.Name == "get_Handle")
                                {
                                    // The handle goes to the first constructor called next: the base constructor of
                                    // the class (its root widget) or a widget class wrapping it.
                                    for (int j = i + 3; j < il.Count && j < i + 12; j++)
                                    {
                                        if (il[j].op.OperandType != OperandType.InlineMethod || !(Resolve(method, il[j].token) is ConstructorInfo ctor))
                                            continue;
                                        // A plain call to a constructor is the base constructor
                                        // call; newobj builds a separate wrapper instead.
                                        lookup.TakesHandle = il[j].op == OpCodes.Call;
                                        // For the root, the wanted type is the Gtk type the class
                                        // derives from; for a wrapper, it is the wrapper's Gtk
                                        // type.
                                        lookup.Cast = NearestGtkType(lookup.TakesHandle ? owner : ctor.DeclaringType);
                                        break;
                                    }
                                }
                            }
                            if (!lookups.TryGetValue(owner, out List<Lookup> list))
                                lookups[owner] = list = new List<Lookup>();
                            list.Add(lookup);
                        }
                    }
                }
            }
            // Merged only after every type is scanned, because a class's lookups may be found
            // before its loader. Lookups of classes that load no layout are dropped.
            foreach (var pair in lookups)
                if (loaders.TryGetValue(pair.Key, out Loader loader))
                    loader.Lookups.AddRange(pair.Value);
            return loaders;
        }

        // Stores (ListStore/TreeStore fields) that a class fills (AppendValues, InsertWithValues, SetValue) and those
        // it hands to a view in code (Model = store, new TreeModelFilter(store)...).
        private static readonly HashSet<FieldInfo> FilledStores = new HashSet<FieldInfo>();
        private static readonly HashSet<FieldInfo> StoresGivenInCode = new HashSet<FieldInfo>();

        private static void NoteStoreUses(MethodBase method, List<(OpCode op, int token)> il)
        {
            for (int i = 0; i < il.Count; i++)
            {
                if (il[i].op != OpCodes.Ldfld && il[i].op != OpCodes.Ldsfld)
                    continue;
                FieldInfo field;
                try { field = method.Module.ResolveField(il[i].token, GenericArgs(method.DeclaringType), GenericArgs(method)); }
                catch (Exception) { continue; }
                if (!typeof(Gtk.ListStore).IsAssignableFrom(field.FieldType) && !typeof(Gtk.TreeStore).IsAssignableFrom(field.FieldType))
                    continue;
                // A call is credited to the nearest store load before it. The search ends at the
                // next store field load or after 39 instructions.
                for (int j = i + 1; j < il.Count && j < i + 40; j++)
                {
                    if (il[j].op == OpCodes.Ldfld || il[j].op == OpCodes.Ldsfld)
                    {
                        FieldInfo other = null;
                        try { other = method.Module.ResolveField(il[j].token, GenericArgs(method.DeclaringType), GenericArgs(method)); }
                        catch (Exception) { }
                        if (other != null && (typeof(Gtk.ListStore).IsAssignableFrom(other.FieldType) || typeof(Gtk.TreeStore).IsAssignableFrom(other.FieldType)))
                            break;
                    }
                    if (il[j].op.OperandType != OperandType.InlineMethod || !(Resolve(method, il[j].token) is MethodBase callee))
                        continue;
                    // Any Model setter counts, as does constructing a tree model type around the
                    // store, as in new TreeModelFilter(store).
                    if (callee.Name == "set_Model" || (callee.IsConstructor && typeof(Gtk.ITreeModel).IsAssignableFrom(callee.DeclaringType)))
                    {
                        StoresGivenInCode.Add(field);
                        break;
                    }
                    if ((callee.Name == "AppendValues" || callee.Name == "InsertWithValues" || callee.Name == "SetValue" || callee.Name == "SetValues")
                        && (callee.DeclaringType == typeof(Gtk.ListStore) || callee.DeclaringType == typeof(Gtk.TreeStore)))
                    {
                        FilledStores.Add(field);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Native GTK 3 and GLib are loaded by their Linux library names.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("libgtk-3.so.0")]
        private static extern IntPtr gtk_builder_get_objects(IntPtr builder);

        [System.Runtime.InteropServices.DllImport("libglib-2.0.so.0")]
        private static extern void g_slist_free(IntPtr list);

        // Every object of a builder (GTK#'s Builder.Objects cannot marshal the list).
        private static List<GLib.Object> BuilderObjects(Gtk.Builder builder)
        {
            var objects = new List<GLib.Object>();
            IntPtr list = gtk_builder_get_objects(builder.Handle);
            // In a GSList node, the data pointer sits at offset 0 and the next pointer at
            // IntPtr.Size, which is 8 on a 64-bit process.
            for (IntPtr node = list; node != IntPtr.Zero; node = System.Runtime.InteropServices.Marshal.ReadIntPtr(node, IntPtr.Size))
                objects.Add(GLib.Object.GetObject(System.Runtime.InteropServices.Marshal.ReadIntPtr(node)));
            // The caller owns only the list nodes, not the objects, so only the list is freed.
            g_slist_free(list);
            return objects;
        }

        // The stores that widgets or model wrappers of the layouts show.
        private static HashSet<IntPtr> ShownModels(IEnumerable<Gtk.Builder> builders)
        {
            var shown = new HashSet<IntPtr>();
            foreach (Gtk.Builder builder in builders)
            {
                foreach (GLib.Object o in BuilderObjects(builder))
                {
                    Gtk.ITreeModel model = null;
                    switch (o)
                    {
                        case Gtk.TreeView v: model = v.Model; break;
                        case Gtk.ComboBox c: model = c.Model; break;
                        case Gtk.IconView v: model = v.Model; break;
                        case Gtk.EntryCompletion c: model = c.Model; break;
                        // A filter or sort wrapper built over a store in the layout counts as
                        // showing it.
                        case Gtk.TreeModelFilter f: model = f.Model; break;
                        case Gtk.TreeModelSort t: model = t.Model; break;
                    }
                    if (model is GLib.Object m)
                        shown.Add(m.Handle);
                }
            }
            return shown;
        }

        /// <summary>
        /// Null for a non-generic type or method, which the Module.Resolve methods accept.
        /// </summary>
        private static Type[] GenericArgs(Type type) => type != null && type.IsGenericType ? type.GetGenericArguments() : null;

        private static Type[] GenericArgs(MethodBase method) => method.IsGenericMethod ? method.GetGenericArguments() : null;

        private static MethodBase Resolve(MethodBase context, int token)
        {
            try
            {
                // An unresolvable token gives null, and the caller skips that instruction.
                return context.Module.ResolveMethod(token, GenericArgs(context.DeclaringType), GenericArgs(context));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Yields every instruction with its 4-byte operand as the token, or 0 when the operand is
        /// of another width. Those other operands are only skipped over.
        /// </summary>
        private static List<(OpCode, int)> Decode(byte[] il)
        {
            var result = new List<(OpCode, int)>();
            int pos = 0;
            while (pos < il.Length)
            {
                short value = il[pos++];
                // 0xFE is the prefix of the two-byte opcodes; the second byte completes the value.
                if (value == 0xFE)
                    value = (short)(0xFE00 | il[pos++]);
                // An unknown opcode throws KeyNotFoundException, which makes the caller skip the
                // method.
                OpCode op = OpCodesByValue[value];
                int token = 0;
                switch (op.OperandType)
                {
                    case OperandType.InlineNone:
                        break;
                    case OperandType.ShortInlineBrTarget:
                    case OperandType.ShortInlineI:
                    case OperandType.ShortInlineVar:
                        pos += 1;
                        break;
                    case OperandType.InlineVar:
                        pos += 2;
                        break;
                    case OperandType.InlineI8:
                    case OperandType.InlineR:
                        pos += 8;
                        break;
                    case OperandType.InlineSwitch:
                        int count = BitConverter.ToInt32(il, pos);
                        // A switch operand is a count followed by that many 4-byte targets: a
                        // count of 3 takes 4 + 12 = 16 bytes.
                        pos += 4 + 4 * count;
                        break;
                    default:
                        token = BitConverter.ToInt32(il, pos);
                        pos += 4;
                        break;
                }
                result.Add((op, token));
            }
            return result;
        }

        internal static class GtkInit
        {
            /// <summary>
            /// GTK is initialised only once per process; later calls return at once.
            /// </summary>
            private static bool done;

            public static void Ensure()
            {
                if (done)
                    return;
                Gtk.Application.Init();
                foreach (string domain in new[] { "Gtk", "GLib-GObject", "GLib", "Gdk", "GdkPixbuf" })
                    GLib.Log.SetLogHandler(domain, GLib.LogLevelFlags.All, GtkLog.Handler);
                done = true;
            }
        }

        // Warnings and criticals that GTK logs while a layout loads (bad property values, wrong children, ...).
        private static class GtkLog
        {
            public static readonly List<string> Messages = new List<string>();
            public static readonly GLib.LogFunc Handler = Handle; // kept alive: GLib calls it from native code

            private static void Handle(string domain, GLib.LogLevelFlags level, string message)
            {
                // Only critical messages, warnings and errors are kept; info and debug output is
                // dropped.
                if ((level & (GLib.LogLevelFlags.Critical | GLib.LogLevelFlags.Warning | GLib.LogLevelFlags.Error)) != 0)
                    Messages.Add($"{domain} {level}: {message}");
            }
        }

        // An X display for GTK: the one in DISPLAY, or an Xvfb of our own on a free display number. GTK is initialised
        // once per process and needs the display until the process ends, so a small shell watches this process and
        // stops the server when it is gone.
        internal static class Display
        {
            public static void Ensure()
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                    return;
                int self = Process.GetCurrentProcess().Id;
                // Display numbers 70 to 199 are tried.
                for (int number = 70; number < 200; number++)
                {
                    // A lock file or a socket means the number is taken.
                    if (File.Exists($"/tmp/.X{number}-lock") || File.Exists($"/tmp/.X11-unix/X{number}"))
                        continue;
                    // Xvfb runs in the background, listening on its Unix socket only. The shell
                    // loops while both this process and Xvfb live, then kills Xvfb.
                    string script = $"Xvfb :{number} -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 & x=$!; "
                        + $"while kill -0 {self} 2>/dev/null && kill -0 $x 2>/dev/null; do sleep 1; done; kill $x 2>/dev/null";
                    var watcher = Process.Start(new ProcessStartInfo("/bin/sh", $"-c \"{script}\"") { UseShellExecute = false });
                    // Waits up to 100 × 50 ms = 5 s for the socket to appear.
                    for (int i = 0; i < 100 && !watcher.HasExited && !File.Exists($"/tmp/.X11-unix/X{number}"); i++)
                        Thread.Sleep(50);
                    // The shell exits early only when Xvfb has died, for example when another
                    // server took the number, so the next number is tried.
                    if (watcher.HasExited)
                        continue;
                    // Set while the watcher still runs, even if the socket has not appeared within
                    // the wait.
                    Environment.SetEnvironmentVariable("DISPLAY", $":{number}");
                    return;
                }
                throw new InvalidOperationException("No free X display for Xvfb");
            }
        }
    }
}
