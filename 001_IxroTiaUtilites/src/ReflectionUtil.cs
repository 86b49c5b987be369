using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace IxroTia.Utilites
{
	/// <summary>
	/// Reflection helper methods.
	/// </summary>
	public static class ReflectionUtil
	{
		#region Generic Method Execution

		/// <summary>
		/// Calls an instance or static method which takes no arguments and returns no value, only if it exists.
		/// </summary>
		/// <param name="target">Object instance on which to call method or null if static.</param>
		/// <param name="method">Method name to call on target/instance.</param>
		/// <returns>True if method was found, false if not found.</returns>
		public static bool CallIfExists(object target, string method)
		{
			object ignore;
			return CallIfExists(target, method, out ignore);
		}

		/// <summary>
		/// Calls an instance or static method which takes no arguments and returns no value, only if it exists.
		/// </summary>
		/// <param name="target">Full type name of the class containing the method to call.</param>
		/// <param name="method">Method name to call on target/instance.</param>
		/// <returns>True if method was found, false if not found.</returns>
		public static bool CallIfExists(string target, string method)
		{
			object ignore;
			return CallIfExists(target, method, out ignore);
		}

		/// <summary>
		/// Calls an instance or static method which takes no arguments and returns no value, only if it exists.
		/// </summary>
		/// <param name="target">Type of instance on which to call method.</param>
		/// <param name="method">Method name to call on target/instance.</param>
		/// <returns>True if method was found, false if not found.</returns>
		public static bool CallIfExists(Type target, string method)
		{
			object ignore;
			return CallIfExists(target, method, out ignore);
		}

		/// <summary>
		/// Calls an instance or static method which takes no arguments and returns no value, only if it exists.
		/// </summary>
		/// <param name="target">Type of instance on which to call method.</param>
		/// <param name="method">Method name to call on target/instance.</param>
		/// <returns>True if method was found, false if not found.</returns>
		public static bool CallIfExists(Type target, object instance, string method)
		{
			object ignore;
			return CallIfExists(target, instance, method, out ignore);
		}

		/// <summary>
		/// Calls an instance or static method which takes no arguments and returns no value, only if it exists.
		/// </summary>
		/// <param name="target">Object instance on which to call method or null if static.</param>
		/// <param name="method">Method name to call on target/instance.</param>
		/// <param name="result">Result of method invocation, only valid if return value is true.</param>
		/// <returns>True if method was found, false if not found.</returns>
		public static bool CallIfExists(object target, string method, out object result)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			if (string.IsNullOrEmpty(method))
				throw new ArgumentNullException("method");

			return CallIfExists(target.GetType(), target, method, out result);
		}

		/// <summary>
		/// Calls an instance or static method which takes no arguments and returns no value, only if it exists.
		/// </summary>
		/// <param name="target">Type of instance on which to call method.</param>
		/// <param name="method">Method name to call on target/instance.</param>
		/// <param name="result">Result of method invocation, only valid if return value is true.</param>
		/// <returns>True if method was found, false if not found.</returns>
		public static bool CallIfExists(string target, string method, out object result)
		{
			if (string.IsNullOrEmpty(target))
				throw new ArgumentNullException("target");

			if (string.IsNullOrEmpty(method))
				throw new ArgumentNullException("method");

			try
			{
				// Without an assembly-qualified name, Type.GetType looks only in the calling
				// assembly and mscorlib.
				Type targetType = Type.GetType(target);
				if (targetType == null)
					throw new ArgumentException(string.Format("Type '{0}' not found for execution of method '{1}'.", target, method));

				return CallIfExists(targetType, method, out result);
			}
			catch (Exception ex)
			{
				throw ExceptionUtil.Rethrow(ex, "An error occurred executiong method '{0}' on target '{1}'.", method, target);
			}
		}

		/// <summary>
		/// Calls an instance or static method which takes no arguments and returns no value, only if it exists.
		/// </summary>
		/// <param name="target">Type of instance on which to call method.</param>
		/// <param name="method">Method name to call on target/instance.</param>
		/// <param name="result">Result of method invocation, only valid if return value is true.</param>
		/// <returns>True if method was found, false if not found.</returns>
		public static bool CallIfExists(Type target, string method, out object result)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			if (string.IsNullOrEmpty(method))
				throw new ArgumentNullException("method");

			object instance = null;
			// An instance is created only for an instance method, so the type needs a
			// parameterless constructor only then.
			var m = target.GetMethod(method, new Type[] {});
			if (m != null && !m.IsStatic)
			{
				try
				{
					instance = Activator.CreateInstance(target);
				}
				catch (Exception ex)
				{
					throw new ArgumentException(string.Format("Unable to create an instance of '{0}'.", target.FullName), ex);
				}
			}

			return CallIfExists(target, instance, method, out result);
		}

		/// <summary>
		/// Calls an instance or static method which takes no arguments and returns no value, only if it exists.
		/// </summary>
		/// <param name="target">Type of instance on which to call method.</param>
		/// <param name="instance">instance on which to call method, or null if method is static.</param>
		/// <param name="method">Method name to call on target/instance.</param>
		/// <param name="result">Result of method invocation, only valid if return value is true.</param>
		/// <returns>True if method was found, false if not found.</returns>
		public static bool CallIfExists(Type target, object instance, string method, out object result)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			if (string.IsNullOrEmpty(method))
				throw new ArgumentNullException("method");

			// Only public methods with no parameters are found, whether static or instance; an
			// exception from inside the method is raised by Invoke as TargetInvocationException.
			var m = target.GetMethod(method, new Type[] {});
			if (m != null)
			{
				result = m.Invoke(instance, null);
				return true;
			}
			
			result = null;
			return false;
		}

		#endregion

		#region Dump

		/// <summary>
		/// Returns a string containing all public fields and properties of data/object. 
		/// Only immutables scalar fields and properties are shown.
		/// </summary>
		/// <param name="data">Object for which all fields and properties of immutable types shall be dumped.</param>
		/// <returns>String detailing the instances public fields and properties of immutable types.</returns>
		public static string Dump(object data)
		{
			return Dump(data, "");
		}

		/// <summary>
		/// Returns a string containing all public fields and properties of data/object. 
		/// Only immutables scalar fields and properties are shown.
		/// </summary>
		/// <param name="data">Object for which all fields and properties of immutable types shall be dumped.</param>
		/// <param name="prefix">Prefix to add to the beginning of each line.</param>
		/// <returns>String detailing the instances public fields and properties of immutable types.</returns>
		public static string Dump(object data, string prefix)
		{
			using (var writer = new StringWriter())
			{
				Dump(data, prefix, writer);
				return writer.ToString();
			}
		}

		/// <summary>
		/// Writes all public fields and properties of data/object to writer. 
		/// Only immutables scalar fields and properties are shown.
		/// </summary>
		/// <param name="data">Object for which all fields and properties of immutable types shall be dumped.</param>
		/// <param name="writer">Where the string would have otherwise been written.</param>
		public static void Dump(object data, TextWriter writer)
		{
			Dump(data, "", writer);
		}

		/// <summary>
		/// Writes all public fields and properties of data/object to writer. 
		/// Only immutables scalar fields and properties are shown.
		/// </summary>
		/// <param name="data">Object for which all fields and properties of immutable types shall be dumped.</param>
		/// <param name="prefix">Prefix to add to the beginning of each line.</param>
		/// <param name="writer">Where the string would have otherwise been written.</param>
		public static void Dump(object data, string prefix, TextWriter writer)
		{
			if (data == null)
				return;	// Nothing to dump.

			try
			{
				Type dataType = data.GetType();
				Type stringType = typeof(string);
				Type dateTimeType = typeof (DateTime);
				List<KeyValuePair<string, object>> dataValues = new List<KeyValuePair<string, object>>();

				// Gather all immutable fields of the type
				FieldInfo[] fields = dataType.GetFields(BindingFlags.Instance | BindingFlags.Public);
				foreach (FieldInfo field in fields)
				{
					Type fieldType = field.FieldType;
					// Only primitives, enums, string and DateTime are listed; nullable, decimal,
					// Guid and TimeSpan members are left out.
					if (fieldType.IsPrimitive || fieldType.IsEnum || fieldType == stringType || fieldType == dateTimeType)
						dataValues.Add(new KeyValuePair<string, object>(field.Name, field.GetValue(data)));
				}

				// Gather all immutable properties of the type
				PropertyInfo[] properties = dataType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
				foreach (PropertyInfo property in properties)
				{
					Type propertyType = property.PropertyType;
					if (propertyType.IsPrimitive || propertyType.IsEnum || propertyType == stringType || propertyType == dateTimeType)
						dataValues.Add(new KeyValuePair<string, object>(property.Name, property.GetValue(data, null)));
				}

				// Determine longest field/property name
				int maxLen = 0;
				foreach (var fieldValuePair in dataValues)
				{
					int keyLen = fieldValuePair.Key.Length;
					if (keyLen > maxLen)
						maxLen = keyLen;
				}

				// Build column format for the name
				string keyColumn = "{0}{1,-" + maxLen + "}";

				// Write all values with their fields
				foreach (var fieldValuePair in dataValues)
				{
					// Nothing is written until every value has been read, because the column width
					// needs all the names first.
					writer.WriteLine(keyColumn + ": {2}", prefix, fieldValuePair.Key, fieldValuePair.Value ?? "<NULL>");
				}
			}
			catch (Exception ex)
			{
				Log.Error(typeof(ReflectionUtil), "An error occurred dumping " + data, ex);
			}
		}
		
		#endregion

		#region Resolve file reference

		/// <summary>
		/// Determines the local file path of an assembly.
		/// </summary>
		/// <param name="assembly">Assembly to locate.</param>
		/// <returns>Local file path of the assembly, or null if <paramref name="assembly"/> is null.</returns>
		public static string LocalPath(Assembly assembly)
		{
			if (assembly == null)
				return null;

			// CodeBase is a URI; converting it through Uri gives the file-system path, with
			// escaped characters decoded.
			return new Uri(assembly.CodeBase).LocalPath;
		}

		#endregion

		#region Automatics Singleton Find-Search Factory functionality

		/// <summary>
		/// Attempts to determine and return an instance of an implementation of an interface in and all AppDomain Assemblies.
		/// </summary>
		/// <typeparam name="T">Interface to use for search.</typeparam>
		/// <param name="localOnly">True to only acquire automatically instantiated interface instances local to the CLI Executable's directory, or false to locate and include any class that compies.</param>
		/// <param name="exportedOnly">Limit located types to exported types only.</param>
		/// <param name="className">Name of the class to create.</param>
		/// <param name="args">Arguments to pass to the constructor of the automatic object instance.</param>
		public static T FindAndCreate<T>(bool localOnly, bool exportedOnly, string className, params object[] args)
		{
			Type[] results = FindAssignableClasses(typeof(T), localOnly, exportedOnly, true, true);
			if (results.Length == 0)
				return default(T);

			// This matches on the short type name, so classes with the same name in different
			// namespaces or assemblies all match; the first one in assembly enumeration order is
			// used.
			IEnumerable<Type> specificResults = results.Where(t => t.Name == className);
			if (specificResults.Count() == 0)
				return default(T);

			if (specificResults.Count() > 1)
			{
				Log.Warn(typeof(ReflectionUtil),
					"FindAndCreate found {0} instances of {1} named {2} whereas only 1 was expected.  Using {3}.  {4}",
					specificResults.Count(),
					typeof(T).FullName,
					className,
					specificResults.First().FullName,
					string.Join("\r\n  ", Array.ConvertAll(specificResults.ToArray(), GetFullName)));
			}

			try
			{
				// This call's result is discarded; the instance is created from the second First()
				// call below.
				specificResults.First();	// We only take the first.
				return (T)Activator.CreateInstance(specificResults.First(), args);
			}
			catch (Exception ex)
			{
				throw ExceptionUtil.Rethrow(ex, "Unable to create instance of {0} found for interface {1} with arguments {2}", 
					specificResults.First().FullName, 
					typeof(T).FullName,
					args.FoldToCommaDelimitedList(a => a.ToString()));
			}
		}

		/// <summary>
		/// Attempts to determine and return an instance of an implementation of an interface in all appDomain Assemblies.
		/// </summary>
		/// <typeparam name="T">Interface to use for search.</typeparam>
		public static T FindAndCreate<T>()
		{
			return FindAndCreate<T>(true, true, true);
		}

		/// <summary>
		/// Finds the first instance of a non-abstract class with interface type T local to the CLI executing assembly.
		/// </summary>
		/// <typeparam name="T">Interface to use for search.</typeparam>
		/// <param name="localOnly">True to only acquire automatically instantiated interface instances local to the CLI Executable's directory, or false to locate and include any class that compies.</param>
		/// <param name="exportedOnly">Limit located types to exported types only.</param>
		/// <param name="loadDll">Load all non-system DLL's to do the reflective search.</param>
		public static T FindAndCreate<T>(bool localOnly, bool exportedOnly, bool loadDll)
		{
			Type[] results = FindAssignableClasses(typeof(T), localOnly, exportedOnly, loadDll, false);
			if (results.Length == 0)
				return default(T);

			if (results.Length != 1)
			{
				Log.Warn(typeof(ReflectionUtil),
				         "FindAndCreate found {0} instances of {1} whereas only 1 was expected.  Using {2}.  {3}",
				         results.Length,
				         typeof(T).FullName,
				         results[0].FullName,
				         string.Join("\r\n  ", Array.ConvertAll(results, GetFullName)));
			}

			try
			{
				// Only results[0] is created, and its position depends on the order
				// AppDomain.GetAssemblies returns; callers that need a particular type when
				// several match should use the className overload.
				return (T) Activator.CreateInstance(results[0]);
			}
			catch (Exception ex)
			{
				throw ExceptionUtil.Rethrow(ex, "Unable to create instance of {0} found for interface {1}.",
				                            results[0].FullName,
				                            typeof (T).FullName);
			}
		}
	
		/// <summary>
		/// Finds all instances of all non-abstract classes with interface type T local to the CLI executing assembly.
		/// </summary>
		/// <typeparam name="T">Interface to use for search.</typeparam>
		public static T[] FindAndCreateAll<T>()
		{
			return FindAndCreateAll<T>(true, true, true);
		}

		/// <summary>
		/// Finds instances of all non-abstract classes with interface type T.
		/// </summary>
		/// <typeparam name="T">Interface to use for search.</typeparam>
		/// <param name="localOnly">True to only acquire automatically instantiated interface instances local to the CLI Executable's directory, or false to locate and include any class that compies.</param>
		/// <param name="exportedOnly">Limit located types to exported types only.</param>
		/// <param name="loadDll">Load all non-system DLL's to do the reflective search.</param>
		public static T[] FindAndCreateAll<T>(bool localOnly, bool exportedOnly, bool loadDll)
		{
			// Resulting array made from the found classes which we were able to create an instance of.
			Type[] possibles = FindAssignableClasses(typeof(T), localOnly, exportedOnly, loadDll);
			// The array is sized for every candidate, then trimmed at the end to the number
			// actually created, which leaves out abstract types and types whose creation failed.
			var results = new T[possibles.Length];
			
			if (possibles.Length == 0)
				return results;

			int index = 0;
			for (int i = 0; i < possibles.Length; i++)
			{
				try
				{
					if (!possibles[i].IsAbstract)
					{
						results[index] = (T)GetOrCreateInstance(possibles[i]);
						index++;
					}
				}
				catch (Exception ex)
				{
					// A failure to create one implementation is logged and that type is skipped,
					// so callers get every instance that could be built rather than an exception.
					Log.Fatal(typeof(ReflectionUtil), String.Format("Unable to create instance of {0} found for interface {1}.", possibles[i].FullName, typeof(T).FullName), ex);
				}
			}

			if (index != results.Length)
				results = ArrayUtil.Shrink(results, index);

			return results;
		}
		
		/// <summary>
		/// Returns all classes local to AppDomain assemblies which are assignable to that specified.
		/// </summary>
		/// <param name="assignable">Types found will be instances of this.</param>
		/// <returns>All types in current domain which implement the 'assignable' interface class.</returns>
		public static Type[] FindAssignableClasses(Type assignable)
		{
			return FindAssignableClasses(assignable, true, false, false);
		}

		
		
		private static readonly HashSet<string> _dllsToSkipLoading = new HashSet<string>() { "TesseractExe.exe" };
		
		private static volatile bool _loadedAllDlls = false;

		private static volatile bool _loadDllErrorsLogged = false;

		/// <summary>
		/// Determines whether a file is a .NET assembly.
		/// </summary>
		public static bool IsFileDotNetAssembly(string dllPath)
		{
			try
			{
				// GetAssemblyName opens the file's metadata without loading it into the AppDomain;
				// only a non-.NET image counts as false, and any other I/O error is thrown.
				AssemblyName.GetAssemblyName(dllPath);
				return true;
			}
			catch (BadImageFormatException)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Returns instances of all classes in the current AppDomain which are assignable to that specified.
		/// </summary>
		/// <param name="assignable">Types found will be instances of this.</param>
		/// <param name="localOnly">True to only return types local to the executing CLI directory.</param>
		/// <param name="exportedOnly">Only return exported types.</param>
		/// <param name="loadDll">True to load all non-system DLL's into the AppDomain before searching for the class.</param>
		/// <returns>All types in current domain which implement the 'assignable' interface class.</returns>
		public static Type[] FindAssignableClasses(Type assignable, bool localOnly, bool exportedOnly, bool loadDll, bool includeAbstract = true)
		{
			List<Type> found = new List<Type>();
			List<string> loadedOk = new List<string>();
			
			// For supporting reflective search all possible DLL's.
			var localPath = Path.GetDirectoryName(typeof(ReflectionUtil).Assembly.CodeBase);
			// The assembly's local path gives the folder that Directory.EnumerateFiles takes.
			var localDirectory = Path.GetDirectoryName(LocalPath(typeof(ReflectionUtil).Assembly));

			StringBuilder logLines = new StringBuilder(1024);
			
			// Assemblies are loaded only once per process; after the first pass _loadedAllDlls
			// stays true, so DLLs copied into the directory later are never loaded by this method.
			if (loadDll && !_loadedAllDlls)
			{
				logLines.AppendFormat("          {0:yyyy-MM-dd HH:mm:ss.ffff} - ReflectionUtil.FindAssignableClasses - Loading all available DLL's for reflective introspection", DateTime.Now);
				logLines.AppendLine();
				logLines.AppendLine("                                       Searching local directory: " + localDirectory);
				foreach (string dll in Directory.EnumerateFiles(localDirectory, "*.dll", SearchOption.AllDirectories).Concat(Directory.EnumerateFiles(localDirectory, "*.exe", SearchOption.AllDirectories)))
				{
					try
					{
						string dllFileName = Path.GetFileName(dll);
						// Files that are not .NET assemblies are skipped quietly here, so the
						// BadImageFormatException handler below only sees images that pass
						// GetAssemblyName but fail to load.
						if (dllFileName == null || !IsFileDotNetAssembly(dll) || _dllsToSkipLoading.Contains(dllFileName))
							continue;

						// The file name is recorded before LoadFrom runs, so the "Loaded ok" list
						// can include a file whose load then threw.
						loadedOk.Add(dllFileName);
						Assembly.LoadFrom(dll);
					}
					catch (BadImageFormatException)
					{
						logLines.AppendLine("                                           BadImageFormatException, skipping.  Should add to '_dllsToSkipLoading'.");
					}
					catch (Exception ex)
					{
						logLines.AppendLine("                                           EXCEPTION, skipping: " + ex);
					}
				}

				// Make sure we don't reload again for each call.
				_loadedAllDlls = true;
			}

			// Quadratic, but CPU cost is pretty inconsequential.
			var asms = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly asm in asms)
			{
				try
				{
					// This compares against localPath, which still carries the URI scheme, because
					// asm.CodeBase is a URI as well; comparing against localDirectory would never
					// match.
					if (localOnly && !Path.GetDirectoryName(asm.CodeBase).Contains(localPath))
						continue;

					Type[] types;
					try
					{
						types = exportedOnly ? asm.GetExportedTypes() : asm.GetTypes();
					}
					catch (Exception getTypesEx)
					{
						logLines.AppendFormat("Unable to get {0} types from {1}\r\n{2}", exportedOnly ? "exported" : "all", asm.FullName, getTypesEx);
						continue;
					}
					
					foreach (Type t in types)
					{
						try
						{
							// The interface or base type itself is never returned, only types that
							// derive from it or implement it; abstract types and interfaces are
							// returned only when includeAbstract is true.
							if (assignable.IsAssignableFrom(t) && assignable != t && (!t.IsAbstract || includeAbstract))
							{
								found.Add(t);
							}
						}
						catch (Exception ex)
						{
							logLines.AppendFormat("Error searching for types assignable to type {0} searching assembly {1} testing {2}{3}\r\n{4}\r\n", assignable.FullName, asm.FullName, t.FullName, FlattenReflectionTypeLoadException(ex), ex);
						}
					}
				}
				catch (Exception ex)
				{
					// Dynamic assemblies throw a not supported exception if GetTypes() is called.
					if (!(ex is NotSupportedException && ex.Message.Contains("not supported in a dynamic")))
					{
						logLines.AppendFormat("Error searching for types assignable to type {0} searching assembly {1} from {2}\r\n{3}\r\n{4}\r\n", assignable.FullName, asm.FullName, asm.CodeBase, FlattenReflectionTypeLoadException(ex), ex);
					}
				}
			}

			// Only the first call that gathers any log text writes it out; later calls drop their
			// log lines even when the errors differ.
			if (!_loadDllErrorsLogged && logLines.Length > 0)
			{
				_loadDllErrorsLogged = true;
				logLines.Append("                                       Loaded ok: " + loadedOk.ToCsv());

				// Defer writing the collected log lines.
				TimerUtil.OneTime(TimeSpan.FromMilliseconds(100), () => Log.Info(typeof(ReflectionUtil), "Delayed logs from FindAssignableClasses.\r\n" + logLines));
			}
			
			return found.ToArray();
		}

		/// <summary>
		/// Returns the exception information from ReflectionTypeLoadException if the exception is a ReflectionTypeLoadException.
		/// </summary>
		/// <param name="ex">Exception thrown from some reflection code.</param>
		/// <returns>The exception information from ReflectionTypeLoadException if the exception is a ReflectionTypeLoadException.</returns>
		private static string FlattenReflectionTypeLoadException(Exception ex)
		{
			var reflectionEx = ex as ReflectionTypeLoadException;
			if (reflectionEx != null)
			{
				return "\r\n\r\n" + string.Join("\r\n\r\n", ListUtil.ToStringArray(reflectionEx.LoaderExceptions));
			}
			return string.Empty;
		}

		#endregion

		#region Type Reflection Methods

		/// <summary>
		/// Creates an instance of a non-singleton or acquires the singleton instance of a singleton class.
		/// </summary>
		/// <param name="typeName">Fully qualified type name, including assembly if the Type is not currently loaded in the current AppDomain.</param>
		/// <returns>Automatic object for type.</returns>
		public static object GetOrCreateInstance(string typeName)
		{
			return GetOrCreateInstance(GetType(typeName));
		}

		/// <summary>
		/// Creates an instance of a non-singleton or acquires the singleton instance of a singleton class.
		/// </summary>
		/// <param name="type">Type to create/acquire.</param>
		/// <returns>Automatic object for type.</returns>
		public static object GetOrCreateInstance(Type type)
		{
			// A public parameterless constructor takes priority, so a class that has one and also
			// a static Instance gets a new object here, not its singleton.
			var defaultConstructor = type.GetConstructor(BindingFlags.Public | BindingFlags.Instance, null, new Type[] { }, null);
			if (defaultConstructor != null)
				return defaultConstructor.Invoke(new object[] { });

			try
			{
				return GetSingletonInstance(type);
			}
			catch (ArgumentException ae)
			{
				// Only ArgumentException, the case where no Instance member exists, is wrapped
				// here; a wrong-typed Instance throws InvalidOperationException and passes through
				// unchanged.
				throw new ArgumentException(string.Format("Cannot create a new instance of {0} since it does not have a parameterless public constructor and can not get singleton instance since it doesn't have an Instance field.", type.FullName), ae);
			}
		}

		/// <summary>
		/// Attempts to find all static string fields in a class type.
		/// </summary>
		/// <param name="type">Class type in which to search for static string fields.</param>
		/// <returns>List of all static string fields in <paramref name="type"/>.</returns>
		public static List<string> GetStaticStringValues(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			var results = new List<string>(fields.Length);
			var stringType = typeof(string);
			foreach (var field in fields)
			{
				if (field.FieldType == stringType)
				{
					var value = (string)field.GetValue(null);
					if (value != null)
						results.Add(value);
				}
			}

			return results;
		}

		#endregion

		#region Assembly loading

		/// <summary>
		/// Loads a .NET Type from typename string and if not found throws an ArgumentException.
		/// </summary>
		/// <param name="typeName">Fully qualified class name to load including assembly reference if not a system type.</param>
		/// <returns>Non-null Type.</returns>
		/// <exception cref="ArgumentException">If type does not exist.</exception>
		public static Type GetType(string typeName)
		{
			if (string.IsNullOrEmpty(typeName))
				throw new ArgumentNullException("typeName");

			Type type = Type.GetType(typeName);
			if (type == null)
				throw new ArgumentException(string.Format("Unable to find type '{0}'.", typeName));

			return type;
		}
		#endregion

		#region Field Get/Set


		/// <summary>
		/// Invokes a public field's value where the field type must be assignable to the generic type T.
		/// </summary>
		/// <typeparam name="T">Required field type.</typeparam>
		/// <param name="target">Target class.</param>
		/// <param name="fieldName">Field name.</param>
		/// <returns>Required value.</returns>
		public static T GetFieldValue<T>(object target, string fieldName)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			return GetFieldValue<T>(target.GetType(), target, fieldName);
		}

		/// <summary>
		/// Invokes a public field's value where the field type must be assignable to the generic type T.
		/// </summary>
		/// <typeparam name="T">Required field type.</typeparam>
		/// <param name="target">Target class.</param>
		/// <param name="fieldName">Field name.</param>
		/// <returns>Required value.</returns>
		public static T GetFieldValue<T>(Type target, string fieldName)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			return GetFieldValue<T>(target, null, fieldName);
		}

		/// <summary>
		/// Invokes a public field's value where the field type must be assignable to the generic type T.
		/// </summary>
		/// <typeparam name="T">Required field type.</typeparam>
		/// <param name="target">Target class type name.</param>
		/// <param name="fieldName">Field name.</param>
		/// <returns>Required value.</returns>
		public static T GetFieldValue<T>(string target, string fieldName)
		{
			if (string.IsNullOrEmpty(target))
				throw new ArgumentNullException("target");

			// Type.GetType returns null when the type is not found, which then fails as an
			// ArgumentNullException on "target" rather than a not-found error.
			return GetFieldValue<T>(Type.GetType(target), fieldName);
		}

		/// <summary>
		/// Gets the value of a static or instance field of any visibility.
		/// </summary>
		/// <typeparam name="T">Required field type.</typeparam>
		/// <param name="target">Type declaring the field.</param>
		/// <param name="instance">Instance to read the field from, or null to create one for instance fields.</param>
		/// <param name="fieldName">Field name.</param>
		/// <returns>Value of the field.</returns>
		private static T GetFieldValue<T>(Type target, object instance, string fieldName)
		{
			FieldInfo field = target.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (field == null)
				throw new ArgumentException(string.Format("Cannot find field '{0}' as public or private, static or instance, of any type on target '{1}'.", fieldName, target.FullName));
			
			// Static fields are read with a null instance even if one was passed. An instance
			// field with no instance gets a new object from the parameterless constructor, so the
			// value read is the one set by construction.
			if (field.IsStatic)
				instance = null;
			else if (instance == null)
			{
				try
				{
					instance = Activator.CreateInstance(target);
				}
				catch (Exception ex)
				{
					throw ExceptionUtil.Rethrow(ex, "Cannot create instance of '{0}' to retrieve instance field '{1}'.", target.FullName, fieldName);
				}
			}

			// Assignability is checked after any instance is created, so a type mismatch can still
			// run the target's constructor first.
			if (!typeof(T).IsAssignableFrom(field.FieldType))
				throw new ArgumentException(string.Format("Cannot retrieve value of '{0}' field '{1}' since it's type '{2}' is not assignable to '{3}'.", target.FullName, fieldName, field.FieldType, typeof(T).FullName));

			return (T)field.GetValue(instance);
		}
		#endregion

		#region Resource Get

		/// <summary>
		/// Gets an embeded resource text file from a resource of the target type's Assembly.
		/// </summary>
		/// <param name="target">Type whos assembly to get resource from.</param>
		/// <param name="name">Name of embeded resource.</param>
		/// <returns>Text of resource.</returns>
		public static string GetResourceText(object target, string name)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			return GetResourceText(target.GetType(), name);
		}

		/// <summary>
		/// Gets an embeded resource text file from a resource of the target type's Assembly.
		/// </summary>
		/// <param name="target">Type whos assembly to get resource from.</param>
		/// <param name="name">Name of embeded resource.</param>
		/// <returns>Text of resource.</returns>
		public static string GetResourceText(Type target, string name)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			if (name.IsNullOrEmpty())
				throw new ArgumentNullException("name");

			Assembly assembly = target.Assembly;
			bool missingResource = false;
			try
			{
				string namePrefix = assembly.GetName().Name;
				// The resource name is prefixed with the assembly's simple name unless it already
				// starts with it; for example "Sql.Query.txt" in assembly "App.Data" becomes
				// "App.Data.Sql.Query.txt".
				if (!name.StartsWith(namePrefix))
					name = namePrefix + "." + name;

				using (Stream stream = assembly.GetManifestResourceStream(name))
				{
					if (stream == null)
					{
						// This flag lets the catch below rethrow the not-found error as it is,
						// instead of wrapping it, so the list of available resources stays in the
						// top-level message.
						missingResource = true;
						throw new ArgumentException(String.Format("Resource '{0}' not found in '{1}'. Available resources are: {2}", name, assembly.FullName, assembly.GetManifestResourceNames().ToCsv()));
					}
					
					using (StreamReader reader = new StreamReader(stream))
					{
						string data = reader.ReadToEnd();
						return data;
					}
				}
			}
			catch (Exception ex)
			{
				if (missingResource)
					throw;
				throw ExceptionUtil.Rethrow(ex, "An error occurred getting resource '{0}' from Assembly '{1}'.", name, assembly.FullName);
			}
		}
		#endregion

		#region Singleton Acquisition

		/// <summary>
		/// Acquires the singleton instance of a class which has a public static Instance field.
		/// </summary>
		/// <param name="typeName">Fully qualified type name including assembly, if the Type is not currently loaded in the AppDomain.</param>
		/// <returns>Class instance or null if not found and expected.</returns>
		public static object GetSingletonInstance(string typeName)
		{
			return GetSingletonInstance(GetType(typeName));
		}

		/// <summary>
		/// Acquires the singleton instance of a class which has a public static Instance field.
		/// </summary>
		/// <param name="type">Type to acquire singleton instance for.</param>
		/// <returns>Class instance or null if not found and expected.</returns>
		public static object GetSingletonInstance(Type type)
		{
			// Prefer the Instance field over the property
			var value = type.GetField("Instance", BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public);
			if (value != null)
			{
				// The field type must equal the class exactly; an Instance field declared as a
				// base type or interface is rejected, not returned.
				if (value.FieldType != type)
					throw new InvalidOperationException(string.Format("{0}.Instance returns {1} but expected {0}", type.FullName, value.FieldType.FullName));
				return value.GetValue(null);
			}

			var property = type.GetProperty("Instance", BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public);
			if (property != null)
			{
				if (property.PropertyType != type)
					throw new InvalidOperationException(string.Format("{0}.Instance returns {1} but expected {0}", type.FullName, property.PropertyType.FullName));
				return property.GetValue(null, null);
			}

			throw new ArgumentException(string.Format("Class {0} does not have an Instance field or property", type.FullName));
		}

		#endregion
		#region Extended Class Miscellaneous Methods

		/// <summary>
		/// Attempts to get a short string representation of a generic type.
		/// ie: Test`1 becomes Test&lt;T&gt;.
		/// </summary>
		/// <param name="type">Type to get string representation for.</param>
		/// <returns>Non-null String representation of generic type.</returns>
		public static string GetShortGenericName(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			
			if (!type.IsGenericType)
				return type.Name;

			var genericArgs = type.GetGenericArguments();
			if (genericArgs.Length == 0)
				return type.Name;

			var sb = new StringBuilder(128);
			sb.Append(type.Name.Left('`'));
			sb.Append('{');
			var names = new string[genericArgs.Length];
			int n = 0;
			foreach (var genericArg in genericArgs)
				names[n++] = GetShortGenericName(genericArg);
			// Type arguments are joined by '-' inside braces; for example
			// Dictionary<string,List<int>> becomes "Dictionary{String-List{Int32}}".
			sb.Append(string.Join("-", names));
			sb.Append('}');

			return sb.ToString();
		}

		/// <summary>
		/// Array.ConvertAll adapter to get the Type's FullName
		/// </summary>
		/// <param name="type">Type for which to get FullName of, or null if passed null.</param>
		/// <returns>FullName of the type, or null if <paramref name="type"/> is null.</returns>
		private static string GetFullName(Type type)
		{
			if (type == null)
				return null;
			return type.FullName;
		}

		/// <summary>
		/// Gets the CodeBase of an assembly in such a way which will not cause an exception.
		/// </summary>
		/// <param name="asm">Assembly whos CodeBase to return.</param>
		/// <returns>CodeBase if accessible, some string if inaccessible, otherwise null.</returns>
		public static string SafeCodeBase(Assembly asm)
		{
			if (asm == null)
				return "<NoAssembly>";
			try
			{
				return asm.CodeBase;
			}
			catch
			{
				return "<NoCodeBase>";
			}
		}

		/// <summary>
		/// Gets a property value and logs any exceptions which occur with the error level.
		/// </summary>
		/// <param name="instance">Instance whos property value to get.</param>
		/// <param name="property">Property whos value to get.</param>
		/// <returns>Value of the property or null if <paramref name="instance"/> or <paramref name="property"/> are null.</returns>
		public static object SafeGetValue(object instance, PropertyDescriptor property)
		{
			if (instance == null || property == null)
				return null;

			try
			{
				return property.GetValue(instance);
			}
			catch (Exception ex)
			{
				Log.ErrorOnce(typeof(ReflectionUtil), string.Format("Unable to get value of '{0}' from '{1}'", property.Name, instance), ex);
				return null;
			}
		}

		/// <summary>
		/// Gets a property value and logs any exceptions which occur with the error level.
		/// </summary>
		/// <param name="instance">Instance whos property value to get.</param>
		/// <param name="property">Property whos value to get.</param>
		/// <returns>Value of the property or null if <paramref name="instance"/> or <paramref name="property"/> are null.</returns>
		public static object SafeGetValue(object instance, PropertyInfo property)
		{
			if (instance == null || property == null)
				return null;

			try
			{
				return property.GetValue(instance, null);
			}
			catch (Exception ex)
			{
				Log.ErrorOnce(typeof(ReflectionUtil), string.Format("Unable to get value of '{0}' from '{1}'", property.Name, instance), ex);
				return null;
			}
		}

		/// <summary>
		/// Sets a property value and logs any exceptions which occur with the error level.
		/// </summary>
		/// <param name="instance">Instance whos property value to get.</param>
		/// <param name="property">Property whos value to get.</param>
		/// <param name="value">Value to set the property to.</param>
		public static void SafeSetValue(object instance, PropertyInfo property, object value)
		{
			if (instance == null || property == null)
				return;

			object setValue;
			try
			{
				// A value that can be assigned directly is set as it is. Otherwise Convert.ChangeType
				// needs it to implement IConvertible, and a nullable property takes its underlying type.
				setValue = property.PropertyType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
			}
			catch (Exception ex)
			{
				Log.ErrorOnce(typeof(ReflectionUtil), ex, "Unable to set value of '{0}' on '{1}' since value is type '{2}' which cannot be converted to '{3}'. Value is '{4}'.", property.Name, property.DeclaringType == null ? "" : property.DeclaringType.FullName, value == null ? "<NULL>" : value.GetType().FullName, property.PropertyType.FullName, value);
				return;
			}

			try
			{
				property.SetValue(instance, setValue);
			}
			catch (Exception ex)
			{
				Log.ErrorOnce(typeof(ReflectionUtil), ex, "Unable to set value of '{0}' on '{1}', an error occurred. Value is '{2}'.", property.Name, property.DeclaringType == null ? "" : property.DeclaringType.FullName, value);
			}
		}

		/// <summary>
		/// Gets the FullName of an assembly in such a way that it will not cause an exception.
		/// </summary>
		/// <param name="asm">Assembly whos FullName to return.</param>
		/// <returns>FullName if accessible, ASM string if inaccessible, otherwise null if <paramref name="asm"/> was null.</returns>
		public static string SafeFullName(Assembly asm)
		{
			if (asm == null)
				return "<NoAssembly>";
			try
			{
				return asm.FullName;
			}
			catch
			{
				return asm.ToString();
			}
		}

		#endregion

		#region Method execution

		/// <summary>
		/// Executes a non-specific public, static or instance, overload of a given method name on a given Type.
		/// </summary>
		/// <param name="type">Type on which to execute the specified method.</param>
		/// <param name="methodName">Name of method to execute.</param>
		/// <param name="args">Method parameters, used to determine which method overload to execute.</param>
		/// <returns>Value returned by the executed method.</returns>
		public static object Execute(Type type, string methodName, params object[] args)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			if (methodName == null)
				throw new ArgumentNullException("methodName");

			foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public))
			{
				if (method.Name == methodName)
				{
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length == args.Length)
					{
						// Make sure the argument types match
						bool foundType = true;
						for (int i = 0; i < parameters.Length; i++)
						{
							Type parameterType = parameters[i].ParameterType;
							// A null argument matches any reference-typed parameter but no
							// value-typed one. The first overload that fits in GetMethods order is
							// used, even when a later one fits more closely.
							if ((args[i] == null && parameterType.IsValueType) ||
								(args[i] != null && !parameterType.IsAssignableFrom(args[i].GetType())))
							{
								foundType = false;
								break;
							}
						}

						if (foundType)
						{
							// Instance methods are called on a new instance or the type's
							// singleton from GetOrCreateInstance; static methods get a null
							// target.
							return method.Invoke(method.IsStatic ? null : GetOrCreateInstance(type), args);
						}
					}
				}
			}

			// Couldn't find the method
			throw new ArgumentException(string.Format("A suitable public method {0} with {1} parameters was not found in {2} for execution", methodName, args.Length, type.FullName));
		}

		/// <summary>
		/// Gets the value of a property where the type must be assignable to T, otherwise throws an ArgumentException.
		/// </summary>
		/// <typeparam name="T">Required return value.</typeparam>
		/// <param name="target">Target type.</param>
		/// <param name="instance">Instance on which to get the property value if type is instance, or null if either type is static or there is no desired instance.</param>
		/// <param name="propertyName">Property name.</param>
		/// <returns>Object instance of property.</returns>
		public static T GetPropertyValue<T>(Type target, object instance, string propertyName)
		{
			PropertyInfo property = target.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (property == null)
				throw new ArgumentException(string.Format("Cannot find property '{0}' as public or private, static or instance, of any type on target '{1}'.", propertyName, target.FullName));

			if (instance == null && !property.GetGetMethod(true).IsStatic)
			{
				try
				{
					instance = Activator.CreateInstance(target);
				}
				catch (Exception ex)
				{
					throw ExceptionUtil.Rethrow(ex, "Cannot create instance of '{0}' to retrieve instance property '{1}'.", target.FullName, propertyName);
				}
			}

			if (!typeof(T).IsAssignableFrom(property.PropertyType))
				throw new ArgumentException(string.Format("Cannot retrieve value of '{0}' property '{1}' since it's type '{2}' is not assignable to '{3}'.", target.FullName, propertyName, property.PropertyType, typeof(T).FullName));	

			return (T)property.GetValue(instance, null);
		}

		/// <summary>
		/// Executes a generic public, static or instance, method with a single type parameter which is used for the return value and inferred parameter types.
		/// </summary>
		/// <typeparam name="T">Type returned from generic method.</typeparam>
		/// <param name="target">Target object or null if the method is static.</param>
		/// <param name="methodName">Method name.</param>
		/// <param name="args">Method arguments, used for overload and generic specification.</param>
		/// <returns>Value returned by generic method.</returns>
		public static T ExecuteMethodWithReturnValue<T>(object target, string methodName, params object[] args)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			if (string.IsNullOrEmpty(methodName))
				throw new ArgumentNullException("methodName");
			
			Type type = target.GetType();
			var methodSelectionA = type.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == methodName);

			if (methodSelectionA.Count() == 0)
				throw new ArgumentException(string.Format("generic method '{0}' on class '{1}' was not found.", methodName, type), "methodName");

			// Only generic definitions taking one type parameter are considered, as
			// MakeGenericMethod throws for any other overload with this name.
			var methodSelectionB = methodSelectionA.Where(m => m.Name == methodName
			                                                   && m.IsGenericMethodDefinition && m.GetGenericArguments().Length == 1
			                                                   && MethodParametersMatchArguments(m.MakeGenericMethod(typeof (T)).GetParameters(), args));
			// Each query below re-runs the whole filter and MakeGenericMethod, because the
			// sequence is deferred and is enumerated again by every Count and by Single.
			var methodSelection = methodSelectionB.Select(m => m.MakeGenericMethod(typeof (T)));

			if (methodSelection.Count() == 0)
				throw new ArgumentException(string.Format("Generic method '{0}' on class '{1}' with parameter types '{2}' was not found.", methodName, type, args.FoldToCommaDelimitedList(a => a.GetType().Name)), "methodName");
			
			if (methodSelection.Count() > 1)
				throw new ArgumentException(string.Format("To many matching methods '{0}' on class '{1}' with parameter types '{2}' was found. Found {3} matching methods: {4}", methodName, type, args.FoldToCommaDelimitedList(a => a.GetType().Name), methodSelection.Count(),
				                                                        methodSelection.FoldToLines(m => string.Format("{0}: [{1}]", methodName, m.GetParameters().FoldToCommaDelimitedList(p => string.Format("{0} [{1}]", p.Name, p.ParameterType.Name))))), "methodName");

			MethodInfo method = methodSelection.Single();

			// The target passed in is used for instance methods; unlike Execute, no new instance
			// is created.
			object result = method.Invoke(method.IsStatic ? null : target, args);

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
		/// Returns true if the specified type is scalar, meaning that it is one of the following types: <list type="bullet"><term>&lt;Primitive&gt;</term><term>String</term><term>DateTime</term><term>TimeSpan</term></list>
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <returns>True if the type is scalar.</returns>
		public static bool IsScalar(this Type type)
		{
			return type != null && (type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(TimeSpan));
		}

		/// <summary>
		/// Whether the parameters of a method are of the specified types.
		/// </summary>
		/// <param name="parameters">Parameters of the method.</param>
		/// <param name="args">Arguments to match against the parameters.</param>
		/// <returns>True if every argument can be passed to its parameter.</returns>
		static bool MethodParametersMatchArguments(ParameterInfo[] parameters, object[] args)
		{
			// The arity has to match exactly, so optional parameters and params arrays must be
			// given explicitly in args.
			if (parameters.Length != args.Length)
				return false;

			// Make sure the argument types match
			for (int i = 0; i < parameters.Length; i++)
			{
				Type parameterType = parameters[i].ParameterType;
				if ((args[i] == null && parameterType.IsValueType) ||
					(args[i] != null && !parameterType.IsAssignableFrom(args[i].GetType())))
				{
					return false;
				}
			}

			return true;
		}

		#endregion

		#region Miscellaneous

		/// <summary>
		/// Takes a string representation of fields and sets them to the specified value.
		/// </summary>
		/// <param name="fields">Property names and the values to set them to.</param>
		/// <param name="obj">Object whose public properties are set.</param>
		public static void SetFields(Dictionary<string, object> fields, object obj)
		{
			PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance | BindingFlags.OptionalParamBinding);
			// Only names that are both public instance properties and dictionary keys are set;
			// extra keys are ignored. Any failed conversion or set throws and leaves the
			// properties already set in place.
			foreach (string method in properties.Select(p => p.Name))
			{
				if (fields.ContainsKey(method))
				{
					object value = fields[method];
					var prop = properties.Where(p => p.Name == method).FirstOrDefault();
					object newValue;
					// Enum names match case-insensitively, and numeric strings are accepted as
					// well. DateTime requires a string value, since a value of any other type
					// becomes null and DateTime.Parse then throws.
					if (prop.PropertyType.IsEnum)
						newValue = Enum.Parse(prop.PropertyType, value.ToString(), true);
					else if (prop.PropertyType == typeof(DateTime))
						newValue = DateTime.Parse(value as string);
					else if (prop.PropertyType == typeof(Guid))
						newValue = new Guid(value.ToString());
					else
						newValue = Convert.ChangeType(value, prop.PropertyType);
					prop.SetValue(obj, newValue, null);
				}
			}
		}

		/// <summary>
		/// Gets the Fields/Properties for a given class's type or any of it's ancestors and applies them to toInstance.
		/// </summary>
		/// <typeparam name="T">Class type for which a shallow copy is to be performed.</typeparam>
		/// <param name="fromInstance">Instance for which to get all fields and properties.</param>
		/// <param name="toInstance">Instance to apply all get'ed fields and properties to.</param>
		public static void ShallowCopyTo<T>(T fromInstance, T toInstance)
		{
			// The walk goes from T up through each base type and stops before object, because
			// GetFields with these flags does not return private fields declared in base classes.
			for (Type type = typeof(T), theObjectType = typeof(object); type != theObjectType && type != null; type = type.BaseType)
			{
				FieldInfo[] clonableFields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				foreach (var cloneField in clonableFields)
				{
					try
					{
						// The copy is shallow: reference-typed fields end up pointing at the same
						// objects in both instances. A field that fails to copy is logged once and
						// skipped, and copying continues.
						cloneField.SetValue(toInstance, cloneField.GetValue(fromInstance));
					}
					catch (Exception ex)
					{
						Log.ErrorOnce(typeof(ReflectionUtil), ex, "Error copying field {0}.{1}.", type.FullName, cloneField.Name);
					}
				}

				PropertyInfo[] clonableProperties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				foreach (PropertyInfo cloneProperty in clonableProperties)
				{
					try
					{
						// Write-only, read-only and indexed properties are skipped, since each one
						// would throw on GetValue or SetValue with no index arguments.
						if (!cloneProperty.CanRead || !cloneProperty.CanWrite || cloneProperty.GetIndexParameters().Length != 0)
							continue;
						cloneProperty.SetValue(toInstance, cloneProperty.GetValue(fromInstance, null), null);
					}
					catch (Exception ex)
					{
						Log.ErrorOnce(typeof(ReflectionUtil), ex, "Error copying property {0}.{1}.", type.FullName, cloneProperty.Name);
					}
				}
			}
		}

		public static string GetAssemblyInformationalVersion(Assembly assembly)
		{ 
			var attributes = assembly.GetCustomAttributes(typeof (AssemblyInformationalVersionAttribute), false).Cast<AssemblyInformationalVersionAttribute>();
			// First throws InvalidOperationException when the assembly has no
			// AssemblyInformationalVersionAttribute.
			var ifv = attributes.First();
			return ifv.InformationalVersion;
		}

		#endregion
	}
}
