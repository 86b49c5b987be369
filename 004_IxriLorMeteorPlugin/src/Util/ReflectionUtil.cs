/*
 * Finds, creates and inspects types at run time through reflection. FindAndCreate,
 * FindAndCreateAll and FindAssignableClasses can first load every managed .dll and .exe under the
 * directory of the assembly that defines ReflectionUtil. They then scan the loaded assemblies for
 * types assignable to a requested type, and the creating methods build instances from those types
 * through GetOrCreateInstance or Activator. Two static flags make the directory scan and the
 * logging of its collected errors happen once per process. The other members are independent
 * helpers: they call methods or read fields, properties and embedded resources by name, dump
 * simple members as aligned text, and copy or set member values by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;

namespace IxriLor.MeteorPlugin.Util
{
// ======================================================================================================================
public static class ReflectionUtil
{
    /// <summary>
    /// File names (not paths) that the directory scan never loads, even when they are managed
    /// assemblies; FindAssignableClasses compares against Path.GetFileName, so subdirectory copies
    /// with the same name are skipped too.
    /// </summary>
    private static readonly HashSet<string> _dllsToSkipLoading = new HashSet<string>() {
                                                                                           "TesseractExe.exe",
                                                                                       };
    /// <summary>
    /// Set once a directory scan has finished, so later calls with loadDll true skip straight to
    /// inspecting the already loaded assemblies.
    /// </summary>
    private static          volatile bool   _loadedAllDlls;
    /// <summary>
    /// Set the first time collected errors are logged; errors gathered by any later call are built
    /// up but never written.
    /// </summary>
    private static          volatile bool   _loadDllErrorsLogged;
    // ======================================================================================================================

    public static bool CallIfExists(object target, string method) { object result; return CallIfExists(target, method, out result); }
    /// <summary>
    /// These out-less overloads discard the result and report only whether a matching parameterless
    /// public method was found and called.
    /// </summary>
    public static bool CallIfExists(string target, string method) { object result; return CallIfExists(target, method, out result); }
    public static bool CallIfExists(Type target, string method) { object result; return CallIfExists(target, method, out result); }
    public static bool CallIfExists(Type target, object instance, string method) { object result; return CallIfExists(target, instance, method, out result); }

    /// <summary>
    /// Dispatches on the object's runtime type and calls the method on this very instance, so no
    /// new instance is created.
    /// </summary>
    public static bool CallIfExists(object target, string method, out object result)
    {
        if (target == null)
        {
            throw new ArgumentNullException("target");
        }

        if (String.IsNullOrEmpty(method))
        {
            throw new ArgumentNullException("method");
        }

        return CallIfExists(target.GetType(), target, method, out result);
    }

    public static bool CallIfExists(string target, string method, out object result)
    {
        if (String.IsNullOrEmpty(target))
        {
            throw new ArgumentNullException("target");
        }

        if (String.IsNullOrEmpty(method))
        {
            throw new ArgumentNullException("method");
        }

        try
        {
            // Type.GetType resolves assembly-qualified names, or bare names only from the calling
            // assembly and mscorlib; an unresolved name yields null rather than throwing.
            Type type = Type.GetType(target);

            if (type == null)
            {
                throw new ArgumentException(String.Format("Type '{0}' not found for execution of method '{1}'.", target, method));
            }

            return CallIfExists(type, method, out result);
        }
        catch (Exception ex)
        {
            // Both the not-found ArgumentException above and any failure inside the called method
            // end up here and are passed to ExceptionUtil.Rethrow with the method and type names
            // added.
            throw ExceptionUtil.Rethrow(ex, "An error occurred executiong method '{0}' on target '{1}'.", method, target);
        }
    }

    public static bool CallIfExists(Type target, string method, out object result)
    {
        if (target == null)
        {
            throw new ArgumentNullException("target");
        }

        if (String.IsNullOrEmpty(method))
        {
            throw new ArgumentNullException("method");
        }

        // Stays null when the method is static or not found; in the not-found case the final
        // overload then returns false without creating anything.
        object instance = null;

        // An instance is created only for an instance method, so a static class needs none.
        var m = target.GetMethod(method, new Type[] {});
        if (m != null && !m.IsStatic)
        {
            try
            {
                instance = Activator.CreateInstance(target);
            }
            catch (Exception ex)
            {
                // Reached, for example, when the type has no public parameterless constructor or
                // is abstract; the original exception is kept as the inner exception.
                throw new ArgumentException(String.Format("Unable to create an instance of '{0}'.", target.FullName), ex);
            }
        }

        return CallIfExists(target, instance, method, out result);
    }

    public static bool CallIfExists(Type target, object instance, string method, out object result)
    {
        if (target == null)
        {
            throw new ArgumentNullException("target");
        }

        if (String.IsNullOrEmpty(method))
        {
            throw new ArgumentNullException("method");
        }

        // An empty type array selects only the public overload taking no parameters, static or
        // instance; overloads with parameters never match.
        MethodInfo info = target.GetMethod(method, new Type[0]);

        if (info != null)
        {
            // For a static method the instance is ignored; an exception thrown by the called
            // method arrives wrapped in a TargetInvocationException.
            result = info.Invoke(instance, null);
            return true;
        }

        result = null;
        return false;
    }

    public static string Dump(object data) { return Dump(data, ""); }

    public static string Dump(object data, string prefix)
    {
        using (StringWriter writer = new StringWriter())
        {
            Dump(data, prefix, writer);
            return writer.ToString();
        }
    }

    public static void Dump(object data, TextWriter writer) { Dump(data, "", writer); }

    /// <summary>
    /// Writes one line per public instance field or property of a primitive, enum, string or
    /// DateTime type. Fields come before properties, and each group follows reflection order.
    /// Nested objects and collections are not walked, and a null data object writes nothing.
    /// </summary>
    public static void Dump(object data, string prefix, TextWriter writer)
    {
        if (data == null) { return; }

        try
        {
            Type type = data.GetType();

            Type stringType = typeof(string);
            Type dateType   = typeof(DateTime);

            List<KeyValuePair<string, object>> items = new List<KeyValuePair<string, object>>();

            // Dump all appropriate primative fields and properties

            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type fieldType = field.FieldType;

                // Decimal, Guid, TimeSpan and nullable types are not primitive, so members of
                // those types are left out.
                if (fieldType.IsPrimitive || fieldType.IsEnum || fieldType == stringType || fieldType == dateType)
                {
                    items.Add(new KeyValuePair<string, object>(field.Name, field.GetValue(data)));
                }
            }

            foreach (PropertyInfo field in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                Type fieldType = field.PropertyType;

                if (fieldType.IsPrimitive || fieldType.IsEnum || fieldType == stringType || fieldType == dateType)
                {
                    items.Add(new KeyValuePair<string, object>(field.Name, field.GetValue(data, null)));
                }
            }

            // Names are padded to the longest one so the colons line up. For keys Id and Name,
            // maxWidth is 4 and Id prints as "Id  : value".
            int maxWidth = 0;

            foreach (KeyValuePair<string, object> item in items)
            {
                int keyWidth = item.Key.Length;

                if (keyWidth > maxWidth)
                {
                    maxWidth = keyWidth;
                }
            }

            foreach (KeyValuePair<string, object> item in items)
            {
                // The width is built into the format string, e.g. "{0}{1,-4}: {2}"; a null value
                // prints as <NULL>.
                writer.WriteLine("{0}{1,-" + maxWidth + "}: {2}", prefix, item.Key, item.Value ?? "<NULL>");
            }
        }
        catch (Exception ex)
        {
            // All values are collected before the first line is written, so a failure while
            // reading a member (for example an indexer of int type) leaves the writer untouched
            // and only logs the error.
            Log.Error(typeof(ReflectionUtil), "An error occurred dumping " + data, ex);
        }
    }

    public static string LocalPath(Assembly assembly)
    {
        if (assembly == null)
        {
            return null;
        }

        // CodeBase is a file URI; Uri.LocalPath turns it into an ordinary file system path.
        return new Uri(assembly.CodeBase).LocalPath;
    }
    
    /// <summary>
    /// Looks only at exported types of local assemblies that are already loaded; it never triggers
    /// the directory scan.
    /// </summary>
    public static T FindAndCreate<T> () { return FindAndCreate<T>(true, true); }

    /// <summary>
    /// Using reflection, find an instance for the interface or class type with a given class name in any assembly in
    /// this appdomain.
    /// </summary>
    /// <typeparam name="T">Type to search for</typeparam>
    /// <param name="className">Class name to create</param>
    /// <returns>newly created instance of the class</returns>
    public static T FindAndCreate<T> (bool localOnly, bool exportedOnly, string className, params object[] args)
    {
        // Unlike the parameterless overload, this passes loadDll true, so the first such call
        // loads every assembly in the local directory tree.
        Type[]      types            = FindAssignableClasses(typeof (T), localOnly, exportedOnly, true);
        // Matching uses the short Name, so same-named classes in different namespaces all count as
        // matches.
        List<Type>  typeNameMatches = types.Where(t => t.Name == className).ToList(); 

        // No assignable type, or none with that name, yields default(T), which is null for
        // reference types and interfaces.
        if (types.Length == 0) { return default(T); }
        if (typeNameMatches.Count == 0) { return default(T); }

        // With several matches the first in scan order is used, and all full names are listed in
        // the warning.
        if (typeNameMatches.Count > 1)
        {
            Log.Warn(typeof (ReflectionUtil), "FindAndCreate found {0} instances of {1} named {2} whereas only 1 was expected." +
                                              "  Using {3}.  {4}", typeNameMatches.Count, typeof(T).FullName, className, typeNameMatches.First().FullName,
                     string.Join("\r\n  ", Array.ConvertAll(typeNameMatches.ToArray(), GetFullName)));
        }

        T instance; 

        try
        {
            // Activator chooses the public constructor that fits the supplied args; with no args
            // the class needs a parameterless constructor.
            instance = (T)Activator.CreateInstance(typeNameMatches.First(), args);
        }
        catch (Exception ex)
        {
            throw ExceptionUtil.Rethrow(ex, "Unable to create instance of {0} found for interface {1} with arguments {2}",
                                        typeNameMatches.First().FullName, typeof (T).FullName,
                                        StringUtil.FoldToCommaDelimitedList(args, a => a.ToString()));
        }

        return instance;
    }

    public static T FindAndCreate<T>(bool localOnly, bool exportedOnly)
    {
        // Every assignable type counts here, abstract ones included, so an abstract type found
        // first makes creation fail below.
        Type[] types = FindAssignableClasses(typeof(T), localOnly, exportedOnly, false);

        if (types.Length == 0) { return default(T); }

        // More than one candidate is not an error; the first type found is used and the others are
        // listed in the warning.
        if (types.Length != 1)
        {
            Log.Warn(typeof (ReflectionUtil), "FindAndCreate found {0} instances of {1} whereas only 1 was expected." +
                                              "  Using {2}.  {3}", types.Length, typeof(T).FullName, types[0].FullName,
                     string.Join("\r\n  ", Array.ConvertAll(types, GetFullName)));
        }

        T instance;

        try
        {
            instance = (T)Activator.CreateInstance(types[0]);
        }
        catch (Exception ex)
        {
            throw ExceptionUtil.Rethrow(ex, "Unable to create instance of {0} found for interface {1}.",
                                        types[0].FullName, typeof (T).FullName);
        }

        return instance;
    }

    /// <summary>
    /// Defaults to local, exported types and loads the local directory's assemblies on the first
    /// call.
    /// </summary>
    public static T[] FindAndCreateAll<T> () { return FindAndCreateAll<T>(true, true, true); }

    /// <summary>
    /// Using reflection, find instances for all implementations of the interface type in any assembly in
    /// this appdomain.
    /// </summary>
    /// <typeparam name="T">Interface/Class to search for</typeparam>
    /// <returns>newly created array of instances</returns>
    public static T[] FindAndCreateAll<T>(bool localOnly, bool exportedOnly, bool loadDll)
    {
        // Assignable abstract classes and interfaces are among the results and are filtered out
        // below.
        Type[] types = FindAssignableClasses(typeof(T), localOnly, exportedOnly, loadDll);

        // Sized for every candidate; slots are filled from the front only by successful creations.
        T[] instances = new T[types.Length];

        if (types.Length != 0)
        {
            int instancesCount = 0;

            foreach (Type type in types)
            {
                try
                {
                    // An abstract type is skipped silently and leaves its slot unused.
                    if (!type.IsAbstract)
                    {
                        // GetOrCreateInstance also accepts classes with a static Instance member
                        // in place of a public parameterless constructor.
                        instances[instancesCount] = (T)GetOrCreateInstance(type);
                        instancesCount++;
                    }
                }
                catch (Exception ex)
                {
                    // A failed creation is logged and the loop goes on, so one broken type does
                    // not stop the others.
                    Log.Fatal(typeof (ReflectionUtil), String.Format("Unable to create instance of {0} found for interface {1}.",
                                                      type.FullName, typeof (T).FullName), ex);
                }
            }

            // Trims the unused tail. For example, with 3 candidates of which 1 is abstract and 1
            // fails, instancesCount is 1 and a one-element array is returned.
            if (instancesCount != instances.Length)
            {
                instances = ArrayUtil.Shrink(instances, instancesCount);
            }
        }

        return instances;
    }

    public static Type[] FindAssignableClasses(Type assignable)
    {
        // Local assemblies only, all types including non-public ones, and no directory scan.
        return FindAssignableClasses(assignable, true, false, false);
    }

    public static bool IsFileDotNetAssembly(string dllPath)
    {
        try
        {
            // Only the outcome matters; GetAssemblyName throws BadImageFormatException for a file
            // that is not a managed assembly, such as a native DLL. Other exceptions reach the
            // caller.
            AssemblyName.GetAssemblyName(dllPath);
            return true;
        }
        catch (BadImageFormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Optionally loads the local assemblies once, then tests every type of every loaded assembly
    /// against the requested type. Each failure is recorded in the errors buffer and does not stop
    /// the scan; the buffer is logged at most once per process.
    /// </summary>
    public static Type[] FindAssignableClasses(Type assignable, bool localOnly, bool exportedOnly, bool loadDll)
    {
        List<Type>      collection   = new List<Type>();
        // The directory keeps the CodeBase URI form, and the localOnly filter below compares
        // assembly directories in that same form.
        string          localPath    = Path.GetDirectoryName(typeof (ReflectionUtil).Assembly.CodeBase);
        // Drops a prefix of the length of "file:\" so the remainder can be passed to
        // Directory.EnumerateFiles.
        string          localPathLocalized = localPath.Substring("file:\\".Length);
        StringBuilder   errors       = new StringBuilder(1024);
        List<string>    loadedDlls   = new List<string>();

        // The time-stamped header is only written to the buffer, which is logged only if the first
        // logging has not yet happened.
        if (loadDll && !_loadedAllDlls)
        {
            errors.AppendFormat("          {0:yyyy-MM-dd HH:mm:ss.ffff} - ReflectionUtil.FindAssignableClasses - " +
                                "Loading all available DLL's for reflective introspection", DateTime.Now);
            errors.AppendLine();
            errors.AppendLine("                                       Searching local directory: " + localPathLocalized);
            
            // load all dlls in local directory, LoadFrom will make them available through AppDomain.CurrentDomain.GetAssemblies
            foreach (string dllPath in Directory.EnumerateFiles(localPathLocalized, "*.dll", SearchOption.AllDirectories)
                                    .Concat(Directory.EnumerateFiles(localPathLocalized, "*.exe", SearchOption.AllDirectories)))
            {
                try
                {
                    string fileName = Path.GetFileName(dllPath);
                    
                    // Non-managed files and names on the skip list are bypassed before any load is
                    // attempted.
                    if (fileName == null || !IsFileDotNetAssembly(dllPath) || _dllsToSkipLoading.Contains(fileName))
                    {
                        continue;
                    }

                    loadedDlls.Add(fileName);

                    // LoadFrom makes each assembly appear in
                    // AppDomain.CurrentDomain.GetAssemblies, which the loop below reads.
                    Assembly.LoadFrom(dllPath);
                }
                catch (BadImageFormatException)
                {
                    errors.AppendLine("                                           BadImageFormatException, skipping.  Should add to '_dllsToSkipLoading'.");
                }
                catch (Exception ex)
                {
                    errors.AppendLine("                                           EXCEPTION, skipping: " + ex);
                }
            }

            // Set even when some files failed to load, so failed files are not retried on later
            // calls.
            _loadedAllDlls = true;
        }

        // Assemblies loaded by any means are inspected, not just those from the scan above.
        foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            try
            {
                // Contains also accepts assemblies from subdirectories of the local directory; a
                // dynamic assembly throws on CodeBase and lands in the outer catch.
                if (localOnly && !Path.GetDirectoryName(asm.CodeBase).Contains(localPath)) { continue; }

                Type[] assemblyTypes;

                try
                {
                    // GetExportedTypes yields public types only; GetTypes may throw
                    // ReflectionTypeLoadException when dependencies cannot be loaded, which skips
                    // the whole assembly.
                    assemblyTypes = exportedOnly ? asm.GetExportedTypes() : asm.GetTypes();
                }
                catch (Exception ex)
                {
                    errors.AppendFormat("Unable to get {0} types from {1}\r\n{2}", exportedOnly ? "exported" : "all", asm.FullName, ex);
                    continue;
                }

                foreach (Type def in assemblyTypes)
                {
                    try
                    {
                        // The requested type itself is excluded, while derived interfaces and
                        // abstract classes are included.
                        if (assignable.IsAssignableFrom(def) && assignable != def)
                        {
                            collection.Add(def);
                        }
                    }
                    catch (Exception ex)
                    {
                        errors.AppendFormat("Error searching for types assignable to type {0} searching assembly {1} testing {2}" +
                                            "{3}\r\n{4}\r\n",
                                            assignable.FullName, asm.FullName, def.FullName, FlattenReflectionTypeLoadException(ex), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error from reading CodeBase on a dynamic assembly is expected and is left
                // out of the log.
                if (!(ex is NotSupportedException && ex.Message.Contains("not supported in a dynamic")))
                {
                    errors.AppendFormat("Error searching for types assignable to type {0} searching assembly {1}" +
                                        " from {2}\r\n{3}\r\n{4}\r\n",
                                        assignable.FullName, asm.FullName, asm.CodeBase, FlattenReflectionTypeLoadException(ex), ex);
                }
            }
        }

        // Once the flag is set, errors from later calls are dropped.
        if (!_loadDllErrorsLogged && errors.Length > 0)
        {
            _loadDllErrorsLogged = true;
            Log.Error(typeof(ReflectionUtil), errors.ToString());
        }

        return collection.ToArray();
    }

    /// <summary>
    /// Returns the loader exceptions of a ReflectionTypeLoadException separated by blank lines, or
    /// an empty string for any other exception, so it can be placed directly into a message.
    /// </summary>
    private static string FlattenReflectionTypeLoadException(Exception ex)
    {
        ReflectionTypeLoadException typeLoadException = ex as ReflectionTypeLoadException;

        if (typeLoadException != null)
        {
            return "\r\n\r\n" + string.Join("\r\n\r\n", StringUtil.ToStringArray(typeLoadException.LoaderExceptions));
        }
        return string.Empty;
    }

    /// <summary>
    /// Name resolution goes through GetType, which throws instead of returning null.
    /// </summary>
    public static object GetOrCreateInstance(string typeName) { return GetOrCreateInstance(GetType(typeName)); }

    public static object GetOrCreateInstance(Type type)
    {
        // Only a public constructor with no parameters qualifies.
        ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, new Type[0], null);

        if (ctor == null)
        {
            // Ok, the type has NO public instantiable constructors. We have a couple of options here.
            // We can search for an Instance field/property. If it is the correct type then return it.
            // Or throw an exception.

            try
            {
                // A mismatched Instance type raises InvalidOperationException, which is not caught
                // here and reaches the caller as is.
                return GetSingletonInstance(type);
            }
            catch (ArgumentException ex)
            {
                // Only the not-found ArgumentException is wrapped, with the original as the inner
                // exception.
                throw new ArgumentException(String.Format("Cannot create a new instance of {0} since it does not have a parameterless public constructor and can not get singleton instance since it doesn't have an Instance field.",
                                                          type.FullName), ex);
            }
        }

        return ctor.Invoke(new object[0]);
    }

    public static List<string> GetStaticStringValues(Type type)
    {
        if (type == null) { throw new ArgumentNullException("type"); }

        // Public and non-public static fields declared on this type; without FlattenHierarchy,
        // base class statics are not included. Const strings are read like any other static field.
        FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        List<string> values = new List<string>(fields.Length);
        Type stringType = typeof (string);

        foreach (FieldInfo field in fields)
        {
            if (field.FieldType == stringType)
            {
                string value = (string)field.GetValue(null);

                // Null fields are skipped, so the list can be shorter than the number of string
                // fields.
                if (value != null) { values.Add(value); }
            }
        }

        return values;
    }

    /// <summary>
    /// Wraps Type.GetType so an unresolved name raises an ArgumentException naming the type instead
    /// of yielding null.
    /// </summary>
    public static Type GetType(string typeName)
    {
        if (String.IsNullOrEmpty(typeName)) { throw new ArgumentNullException("typeName"); }

        Type type = Type.GetType(typeName);

        if (type == null) { throw new ArgumentException(String.Format("Unable to find type '{0}'.", typeName)); }

        return type;
    }

    /// <summary>
    /// Reads the field from this very object when the field is an instance field; static fields
    /// ignore it.
    /// </summary>
    public static T GetFieldValue<T>(object target, string fieldName)
    {
        if (target == null)
        {
            throw new ArgumentNullException("target");
        }

        return GetFieldValue<T>(target.GetType(), target, fieldName);
    }

    public static T GetFieldValue<T>(Type target, string fieldName)
    {
        if (target == null)
        {
            throw new ArgumentNullException("target");
        }

        return GetFieldValue<T>(target, null, fieldName);
    }

    public static T GetFieldValue<T>(string target, string fieldName)
    {
        if (String.IsNullOrEmpty(target))
        {
            throw new ArgumentNullException("target");
        }

        // An unresolved type name passes null to the Type overload, which then throws
        // ArgumentNullException for target.
        return GetFieldValue<T>(Type.GetType(target), fieldName);
    }

    private static T GetFieldValue<T>(Type target, object instance, string fieldName)
    {
        // The field is looked up on the given type at any visibility, static or instance.
        FieldInfo info = target.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        if (info == null)
        {
            throw new ArgumentException(String.Format("Cannot find field '{0}' as public or private, static or instance, of any type on target '{1}'.",
                                                      fieldName, target.FullName));
        }

        // A static field is read without an instance even when the caller supplied one.
        if (info.IsStatic)
        {
            instance = null;
        }
        else
        {
            if (instance == null)
            {
                // Try to create an instance of the class.

                try
                {
                    // With no object given for an instance field, a new instance from the
                    // parameterless constructor is read, so the value is that of a fresh object.
                    instance = Activator.CreateInstance(target);
                }
                catch (Exception ex)
                {
                    throw ExceptionUtil.Rethrow(ex, "Cannot create instance of '{0}' to retrieve instance field '{1}'.",
                                                target.FullName, fieldName);
                }
            }
        }

        // We have a field, is it the correct type?
        if (!typeof(T).IsAssignableFrom(info.FieldType))
        {
            // The check is on the declared type: T as object accepts any field, but T as long
            // rejects an int field even though the value would fit.
            throw new ArgumentException(String.Format("Cannot retrieve value of '{0}' field '{1}' since it's type '{2}' is not assignable to '{3}'.",
                                                      target.FullName, fieldName, info.FieldType, typeof(T).FullName));
        }

        // Value-type fields come back boxed, and the cast unboxes them to T.
        return (T)info.GetValue(instance);
    }

    public static string GetResourceText(object target, string name)
    {
        if (target == null)
        {
            throw new ArgumentNullException("target");
        }

        return GetResourceText(target.GetType(), name);
    }

    /// <summary>
    /// Reads an embedded manifest resource as text, found through the assembly that defines the
    /// given type.
    /// </summary>
    public static string GetResourceText(Type target, string name)
    {
        if (target == null)
        {
            throw new ArgumentNullException("target");
        }

        if (StringUtil.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException("name");
        }

        Assembly assembly = target.Assembly;

        // Marks the not-found error so the catch block rethrows it unchanged rather than wrapping
        // it.
        bool isResourceNullException = false;

        try
        {
            string asmName = assembly.GetName().Name;

            // Short names are qualified with the assembly's simple name, e.g. Data.txt in assembly
            // Foo becomes Foo.Data.txt. Any name that already starts with that text is used as is.
            if (!name.StartsWith(asmName)) { name = asmName + "." + name; }

            // A null stream means no resource has exactly this name; the error then lists every
            // resource name the assembly has.
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    isResourceNullException = true;
                    throw new ArgumentException(String.Format("Resource '{0}' not found in '{1}'. Available resources are: {2}",
                                                              name, assembly.FullName, StringUtil.ToCsv(assembly.GetManifestResourceNames())));
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        catch (Exception ex)
        {
            // A plain throw keeps the not-found ArgumentException and its stack trace; every other
            // failure is wrapped with the resource and assembly names.
            if (isResourceNullException) { throw; }

            throw ExceptionUtil.Rethrow(ex, "An error occurred getting resource '{0}' from Assembly '{1}'.", name, assembly.FullName);
        }
    }

    public static object GetSingletonInstance(string typeName) { return GetSingletonInstance(GetType(typeName)); }

    /// <summary>
    /// Returns the value of a public static member named Instance, checking a field before a
    /// property.
    /// </summary>
    public static object GetSingletonInstance(Type type)
    {
        // Look for a static field called "Instance".

        FieldInfo field = type.GetField("Instance", BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public);

        // The lookup ignores case, so a static field named instance also matches.
        if (field != null)
        {
            // The declared type must equal the class exactly; an Instance typed as a base class or
            // interface is rejected.
            if (field.FieldType != type)
            {
                throw new InvalidOperationException(String.Format("{0}.Instance returns {1} but expected {0}",
                                                                  type.FullName, field.FieldType.FullName));
            }

            return field.GetValue(null);
        }

        // Look for a static property called Instance.

        PropertyInfo property = type.GetProperty("Instance", BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public);

        // Reached only when no matching field exists; the same exact-type rule applies.
        if (property != null)
        {
            if (property.PropertyType != type)
            {
                throw new InvalidOperationException(String.Format("{0}.Instance returns {1} but expected {0}",
                                                                  type.FullName, property.PropertyType.FullName));
            }

            return property.GetValue(null, null);
        }

        // Callers such as GetOrCreateInstance rely on this being an ArgumentException to tell a
        // missing member from a mistyped one.
        throw new ArgumentException(String.Format("Class {0} does not have an Instance field or property", type.FullName));
    }

    /// <summary>
    /// Builds a compact generic name: the name part comes from StringUtil.Left on the CLR name,
    /// followed by the argument names in braces separated by dashes.
    /// </summary>
    public static string GetShortGenericName(Type type)
    {
        if (type == null) { throw new ArgumentNullException("type"); }

        // Non-generic types return Type.Name, e.g. String or Int32, without a namespace.
        if (!type.IsGenericType) { return type.Name; }

        var args = type.GetGenericArguments();

        if (args.Length == 0) { return type.Name; }

        var builder = new StringBuilder(128);

        builder.Append(StringUtil.Left(type.Name, '`'));
        builder.Append('{');

        var strArgs = new string[args.Length];
        int index   = 0;

        foreach (var arg in args)
        {
            // Recursion gives nested generic arguments their own braces; for an open generic
            // definition the arguments are type parameters and render under their own names.
            strArgs[index++] = GetShortGenericName(arg);
        }

        builder.Append(String.Join("-", strArgs));
        builder.Append('}');

        return builder.ToString();
    }

    /// <summary>
    /// Null-tolerant converter used with Array.ConvertAll when listing candidate types in the
    /// warnings.
    /// </summary>
    private static string GetFullName(Type type)
    {
        if (type == null) { return null; }

        return type.FullName;
    }

    /// <summary>
    /// Reading CodeBase can throw, for example for dynamic assemblies, so a fixed marker is
    /// returned in place of the value.
    /// </summary>
    public static string SafeCodeBase(Assembly asm)
    {
        if (asm == null) { return "<NoAssembly>"; }

        try
        {
            return asm.CodeBase;
        }
        catch {}

        return "<NoCodeBase>";
    }

    /// <summary>
    /// Returns null both for a null property value and for a failed read; the failure is only
    /// logged.
    /// </summary>
    public static object SafeGetValue(object instance, PropertyDescriptor property)
    {
        if (instance == null || property == null) { return null; }

        try
        {
            return property.GetValue(instance);
        }
        catch (Exception ex)
        {
            Log.ErrorOnce(typeof(ReflectionUtil), String.Format("Unable to get value of '{0}' from '{1}'", property.Name, instance), ex);
            return null;
        }
    }

    /// <summary>
    /// Same as the descriptor overload but for a PropertyInfo, read without index arguments.
    /// </summary>
    public static object SafeGetValue(object instance, PropertyInfo property)
    {
        if (instance == null || property == null) { return null; }

        try
        {
            return property.GetValue(instance, null);
        }
        catch (Exception ex)
        {
            Log.ErrorOnce(typeof(ReflectionUtil), String.Format("Unable to get value of '{0}' from '{1}'", property.Name, instance), ex);
            return null;
        }
    }

    /// <summary>
    /// Converts the value to the property's type and assigns it. A failure at either step is logged
    /// and never thrown, and a failed conversion leaves the property unchanged. For example, the
    /// string "42" set on an int? property converts to the int 42.
    /// </summary>
    public static void SafeSetValue(object instance, PropertyInfo property, object value)
    {
        if (instance == null || property == null) { return; }

        object converted;

        try
        {
            // A null value converts to null for reference types but fails for value types, which
            // is logged and the property left unchanged. The source type must implement
            // IConvertible unless it already matches; a nullable property takes its underlying type.
            converted = Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
        }
        catch (Exception ex)
        {
            Log.ErrorOnce(typeof(ReflectionUtil), ex,
                          "Unable to set value of '{0}' on '{1}' since value is type '{2}' which cannot be converted to '{3}'. Value is '{4}'.",
                          property.Name, property.DeclaringType == null ? "" : property.DeclaringType.FullName,
                          value == null ? "<NULL>" : value.GetType().FullName, property.PropertyType.FullName, value);
            return;
        }

        // Conversion and assignment are guarded separately so the log tells which step failed.
        try
        {
            property.SetValue(instance, converted);
        }
        catch (Exception ex)
        {
            Log.ErrorOnce(typeof(ReflectionUtil), ex, "Unable to set value of '{0}' on '{1}', an error occurred. Value is '{2}'.",
                          property.Name, property.DeclaringType == null ? "" : property.DeclaringType.FullName, value);
        }
    }

    /// <summary>
    /// FullName is tried first, and ToString is the fallback when reading it throws.
    /// </summary>
    public static string SafeFullName(Assembly asm)
    {
        if (asm == null) { return "<NoAssembly>"; }

        try
        {
            return asm.FullName;
        }
        catch { }

        return asm.ToString();
    }

    /// <summary>
    /// Calls the first public method, static or instance, whose name and parameter count match and
    /// whose parameter types accept the runtime types of the arguments.
    /// </summary>
    public static object Execute(Type type, string methodName, params object[] args)
    {
        if (type == null)
        {
            throw new ArgumentNullException("type");
        }

        if (methodName == null)
        {
            throw new ArgumentNullException("methodName");
        }

        // Can't use GetMethod(methodName, types) as that finds only an exact match and won't match derived arg types.
        // Have to iterate through methods, check method name and the types on the method signature.
        // This will make it harder to decide if multiple matches occur.

        MethodInfo[] methods = type.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public);

        // GetMethods does not guarantee an order, so when several overloads fit, which one runs is
        // not fixed.
        foreach (MethodInfo method in methods)
        {
            if (method.Name != methodName) { continue; }

            ParameterInfo[] parameters = method.GetParameters();

            // Optional and params parameters are not expanded; the argument count must equal the
            // parameter count exactly.
            if (parameters.Length != args.Length) { continue; }

            bool match = true;

            for (int i = 0; i < parameters.Length; i++)
            {
                Type parameterType = parameters[i].ParameterType;

                // Null fits only reference-type parameters; nullable value types such as int?
                // count as value types here, so null never matches them.
                if ((args[i] == null && parameterType.IsValueType) ||
                    (args[i] != null && !parameterType.IsInstanceOfType(args[i])))
                {
                    match = false;
                    break;
                }
            }

            // Instance methods are called on a new or singleton object from GetOrCreateInstance,
            // never on one supplied by the caller.
            if (match) { return method.Invoke(method.IsStatic ? null : GetOrCreateInstance(type), args); }
        }

        // Raised whether no method has the name or none has a fitting signature; the message gives
        // only the name and argument count.
        throw new ArgumentException(String.Format("A suitable public method {0} with {1} parameters was not found in {2} for execution",
                                                   methodName, args.Length, type.FullName));
    }

    /// <summary>
    /// Reads a property by name at any visibility from the given object, or from a new instance
    /// when none is supplied.
    /// </summary>
    public static T GetPropertyValue<T>(Type target, object instance, string propertyName)
    {
        // Static and instance properties are searched, public and non-public.
        PropertyInfo info = target.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        // Indexers share their name with ordinary properties and would also be found here.
        if (info == null)
        {
            throw new ArgumentException(String.Format("Cannot find property '{0}' as public or private, static or instance, of any type on target '{1}'.",
                                                      propertyName, target.FullName));
        }

        // With no instance, one is created by the parameterless constructor for an instance
        // property and the property read from that new object.
        if (instance == null && !info.GetGetMethod(true).IsStatic)
        {
            // Try to create an instance of the class.

            try
            {
                instance = Activator.CreateInstance(target);
            }
            catch (Exception ex)
            {
                throw ExceptionUtil.Rethrow(ex, "Cannot create instance of '{0}' to retrieve instance property '{1}'.",
                                            target.FullName, propertyName);
            }
        }

        // We have a property, is it the correct type?
        if (!typeof(T).IsAssignableFrom(info.PropertyType))
        {
            throw new ArgumentException(String.Format("Cannot retrieve value of '{0}' property '{1}' since it's type '{2}' is not assignable to '{3}'.",
                                                      target.FullName, propertyName, info.PropertyType, typeof(T).FullName));
        }

        // Read with no index arguments; a value-type result is unboxed by the cast.
        return (T)info.GetValue(instance, null);
    }

    /// <summary>
    /// Calls a generic method on the object, with its one type parameter closed over T, and returns
    /// the result cast to T. T serves both as the type argument and as the expected result type.
    /// </summary>
    public static T ExecuteMethodWithReturnValue<T>(object target, string methodName, params object[] args)
    {
        if (target == null) { throw new ArgumentNullException("target"); }

        if (String.IsNullOrEmpty(methodName)) { throw new ArgumentNullException("methodName"); }

        Type type = target.GetType();

        // Public static and instance methods, including inherited ones, are kept by name only at
        // this stage.
        List<MethodInfo> methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).Where(m => m.Name == methodName).ToList();

        // Non-generic methods with this name pass this check but are never matched below, leading
        // to the second error.
        if (methods.Count == 0)
        {
            throw new ArgumentException(String.Format("generic method '{0}' on class '{1}' was not found.",
                                                                                        methodName, type), "methodName");
        }

        // Only generic definitions with exactly one type parameter are closed over T; arguments
        // are matched against the closed signature.
        List<MethodInfo> matchingMethods = methods.Where(m => m.Name == methodName && m.IsGenericMethodDefinition && m.GetGenericArguments().Length == 1 && MethodParametersMatchArguments(m.MakeGenericMethod(typeof(T)).GetParameters(), args))
                                                  .Select<MethodInfo, MethodInfo>(m => m.MakeGenericMethod(typeof(T))).ToList();

        // For example, with Get<X>(string key) and the argument "a", closing over int gives
        // Get<int>(string), which matches; the argument null would match as well.
        if (matchingMethods.Count == 0)
        {
            throw new ArgumentException(String.Format("Generic method '{0}' on class '{1}' with parameter types '{2}' was not found.",
                                                                                        methodName, type, StringUtil.FoldToCommaDelimitedList(args, a => a.GetType().Name)), "methodName");
        }

        // Ambiguity is an error here, unlike Execute, which takes the first fit.
        if (matchingMethods.Count > 1)
        {
            throw new ArgumentException(String.Format("To many matching methods '{0}' on class '{1}' with parameter types '{2}' was found. Found {3} matching methods: {4}",
                                                                                        methodName, type,
                                                                                        StringUtil.FoldToCommaDelimitedList(args, a => a.GetType().Name),
                                                                                        matchingMethods.Count(),
                                                                                        StringUtil.FoldToLines(matchingMethods,
                                                                                                               m => String.Format("{0}: [{1}]", methodName, StringUtil.FoldToCommaDelimitedList(m.GetParameters(),
                                                                                                                                                                                                p => String.Format("{0} [{1}]",
                                                                                                                                                                                                                   p.Name,
                                                                                                                                                                                                                   p.ParameterType.Name))))), "methodName");
        }

        MethodInfo info = matchingMethods.Single();

        // Static methods are invoked without the target; instance methods run on the given object.
        object result = info.Invoke(info.IsStatic ? null : target, args);

        // Only an InvalidCastException is wrapped with the expected and actual type names.
        try
        {
            return (T)result;
        }
        catch (InvalidCastException ex)
        {
            throw ExceptionUtil.Rethrow(ex, "Cast failed. Expected type '{0}' but was '{1}'", typeof(T).FullName, result == null ? "<NULL>" : result.GetType().FullName);
        }
    }

    /// <summary>
    /// Extension method; null yields false. Unlike Dump's filter, TimeSpan is included and enums
    /// are not, and decimal is not primitive in reflection, so it is not scalar here.
    /// </summary>
    public static bool IsScalar(this Type type)
    {
        return type != null &&
               (type.IsPrimitive || type == typeof(String) || type == typeof(DateTime) || type == typeof(TimeSpan));
    }

    /// <summary>
    /// The same rule as Execute's inline check: counts must be equal, null fits only reference-type
    /// parameters, and anything else must be an instance of the parameter type.
    /// </summary>
    private static bool MethodParametersMatchArguments(ParameterInfo[] parameters, object[] args)
    {
        if (parameters.Length != args.Length) { return false; }

        for (int i = 0; i < parameters.Length; i++)
        {
            Type parameterType = parameters[i].ParameterType;

            if ((args[i] == null && parameterType.IsValueType) ||
                (args[i] != null && !parameterType.IsInstanceOfType(args[i])))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// This can be used to set the properties of a Mock Type
    /// </summary>
    public static void SetFields(Dictionary<string, object> fields, object obj)
    {
        // Only public instance properties are set; dictionary keys without a property of that name
        // are ignored.
        PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance | BindingFlags.OptionalParamBinding);

        // Keys are looked up with the dictionary's own comparer against each property name.
        foreach (string method in properties.Select(p => p.Name))
        {
            if (fields.ContainsKey(method))
            {
                var    value = fields[method];
                //This is to prevent errors with this dynamic system where
                //a field might not actually be a member of the passed type
                //instead of throwing an error, we will just ignore the change

                PropertyInfo info = properties.First(p => p.Name == method);
                object convValue;

                // Enums parse case-insensitively from the value's text; DateTime needs a string
                // value, since any other type becomes null for DateTime.Parse.
                if (info.PropertyType.IsEnum) { convValue = Enum.Parse(info.PropertyType, value.ToString(), true); }
                else if (info.PropertyType == typeof(DateTime)) { convValue = DateTime.Parse(value as string); }
                else if (info.PropertyType == typeof(Guid)) { convValue = new Guid(value.ToString()); }
                else { convValue = Convert.ChangeType(value, info.PropertyType); }
                // Nothing here is caught, so a failed conversion or setter stops the loop, and
                // properties already visited keep their new values.
                info.SetValue(obj, convValue, null);
            }
        }
    }

    /// <summary>
    /// WARNING: This is a shallow copy based of what would have been a deep copy
    /// READ BELOW >
    /// This will copy both the Public and Private members over that it can
    /// The reason Private is important is that if the toInstance is a List<...>
    /// the List stuff is typically what is private and the IMPORTANT part of the list.
    /// </summary>
    public static void ShallowCopyTo<T>(T fromInstance, T toInstance)
    {
        // Uses the static type T, not the runtime type, so fields added by a more derived runtime
        // class are not copied. Object's own members are excluded.
        for (Type copyType = typeof (T); copyType != typeof (Object) && copyType != null;
             copyType      = copyType.BaseType)
        {
            // Walking the base chain reaches private fields declared on base classes, which
            // GetFields on a derived type does not return; inherited non-private fields get copied
            // again at each level.
            foreach (FieldInfo fInfo in copyType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                try
                {
                    // Copies the reference for reference-type fields, so both instances then share
                    // the same referenced objects.
                    fInfo.SetValue(toInstance, fInfo.GetValue(fromInstance));
                }
                catch (Exception ex)
                {
                    Log.ErrorOnce(typeof (ReflectionUtil), ex, "Error copying field {0}.{1}.", copyType.FullName, fInfo.Name);
                }
            }

            // Properties are copied after fields, so their setters run on an object whose fields
            // already hold copied values.
            foreach (PropertyInfo pInfo in copyType.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                try
                {
                    // Read-only, write-only and indexed properties are skipped, since they cannot
                    // be copied with a plain get and set.
                    if (!pInfo.CanRead || !pInfo.CanWrite || pInfo.GetIndexParameters().Length > 0) { continue; }

                    pInfo.SetValue(toInstance, pInfo.GetValue(fromInstance, null), null);
                }
                catch (Exception ex)
                {
                    Log.ErrorOnce(typeof (ReflectionUtil), ex, "Error copying property {0}.{1}.", copyType.FullName, pInfo.Name);
                }
            }
        }
    }
}
}
