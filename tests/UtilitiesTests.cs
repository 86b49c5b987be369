/*
 * Exercises the IxroTia utility library one area per test, from logging and configuration through
 * threading, reflection, validation and context storage. Tests that need files take a fresh temp
 * folder from NewFolder. Tests that swap process-wide state (Console.Out, the thread culture, or
 * MathUtil's private random) put it back in finally. ConfigurationProxy.Configuration and the log
 * appender's expectations are static and outlive a test unless reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using IxroTia.Utilites;
using IxroTia.Utilites.Validation;
using log4net.Core;
using Xunit;

namespace Tests
{
    public class UtilitiesTests
    {
        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ixrotia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void U1_LogWritesToItsFileConsoleAndBuffer()
        {
            var text = "log line " + Guid.NewGuid();
            var console = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(console);
            try
            {
                // The buffer collects what Log writes while it is alive, so HasText can check each
                // message right after it is logged.
                using (var buffer = new LogBuffer(typeof(UtilitiesTests)))
                {
                    Log.Warn(this, "{0} of {1}", text, 2);
                    Assert.True(buffer.HasText(text + " of 2"));
                    // A pattern that does not fit its arguments is logged as it is, not thrown.
                    Log.Warn(this, new IOException("disk"), "{0} {1} " + text, "only one");
                    Assert.True(buffer.HasText("{0} {1} " + text + ": only one"));
                }
            }
            finally { Console.SetOut(previous); }

            Assert.Contains(text + " of 2", console.ToString());
            var file = Path.Combine(Log.LogPath, "Debug.log");
            Assert.Equal(file, Log.CurrentLogFile);
            var xml = "<root>\n" + string.Join("\n", Enumerable.Range(1, 400).Select(i => i == 200 ? "<bad" : "<i>line" + i + "</i>")) + "\n</root>";
            var xmlError = Assert.Throws<System.Xml.XmlException>(() => new System.Xml.XmlDocument().LoadXml(xml));
            Assert.Contains("line199", Log.XmlParseExceptionContext(xmlError, xml));
            // FileShare.ReadWrite lets this reader open the log while the logger still has it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains(text, reader.ReadToEnd());

            var steps = new StepStopwatch();
            steps.Step("load");
            Assert.Equal(steps.FormatSteps(), steps.FormatSteps());
            // A folder that does not exist gives an empty result instead of throwing.
            Assert.Empty(GatherFiles.GatherAllFiles(Path.Combine(NewFolder(), "nope"), ".log", DateTime.MinValue, null, f => DateTime.Now));

            // An expectation with capitals is met by the same text in any case.
            UnitTestLogAppender.Warn("Disk Full");
            // The event's message contains the expected text, so the Warn entry leaves the private
            // static _stringsToExpect, which is read here by reflection.
            new UnitTestLogAppender().DoAppend(new LoggingEvent(new LoggingEventData { Level = Level.Warn, Message = "Disk Full now" }));
            var pending = (IDictionary<Level, List<string>>)typeof(UnitTestLogAppender).GetField("_stringsToExpect", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.False(pending.ContainsKey(Level.Warn));
            UnitTestLogAppender.Clear();
        }

        /// <summary>
        /// Each property passes GetValue a lambda naming itself, plus its default. The default is
        /// returned when no loaded source sets that key.
        /// </summary>
        private class Settings : ConfigBase
        {
            public int Retries => GetValue(() => Retries, 1);
            public TimeSpan Timeout => GetValue(() => Timeout, TimeSpan.Zero);
            public bool DebugMode => GetValue(() => DebugMode, false);
            public string Name => GetValue(() => Name, "none");
            public IComparable Rank => GetValue(() => Rank, (IComparable)null);
            public int? Limit => GetValue(() => Limit, (int?)null);
        }

        [Fact]
        public void U2_ConfigurationFromJsonFilesAndFlags()
        {
            var folder = NewFolder();
            // a.json gives Retries as the string "3" and Timeout as TimeoutSeconds 90. The asserts
            // show these convert to the int 3 and a 90-second TimeSpan.
            File.WriteAllText(Path.Combine(folder, "a.json"), "{\"Retries\": \"3\", \"TimeoutSeconds\": 90, \"Name\": \"first\", \"Rank\": 5, \"Limit\": 4}");
            // The lower-case "name" in the later file b.json overrides the "first" from a.json, so
            // keys match regardless of case and later files win.
            File.WriteAllText(Path.Combine(folder, "b.json"), "{\"name\": \"second\"}");
            // An empty file named Debug-Mode.txt in the folder turns DebugMode on through
            // LoadFlags.
            File.WriteAllText(Path.Combine(folder, "Debug-Mode.txt"), "");
            var settings = new Settings();
            // LoadFiles still returns true with the nonexistent missing.json among its paths.
            Assert.True(settings.LoadFiles(Path.Combine(folder, "a.json"), Path.Combine(folder, "missing.json"), Path.Combine(folder, "b.json")));
            settings.LoadFlags(folder);

            Assert.Equal(3, settings.Retries);
            Assert.Equal(TimeSpan.FromSeconds(90), settings.Timeout);
            Assert.Equal("second", settings.Name);
            Assert.True(settings.DebugMode);
            Assert.Equal("5", settings.Rank?.ToString());
            Assert.Equal(4, settings.Limit);
            // A .xml path is refused with ArgumentException, and malformed JSON throws as well.
            Assert.Throws<ArgumentException>(() => settings.LoadFile(Path.Combine(folder, "a.xml")));
            Assert.ThrowsAny<Exception>(() => settings.LoadJson("{not json"));
        }

        [Fact]
        public void U2_ConfigurationProxyReadsSectionsFromTheAssignedFile()
        {
            var path = Path.Combine(NewFolder(), "app.config");
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"Mode\" value=\"fast\"/></appSettings></configuration>");
            // Pointing ConfigurationProxy at a mapped file makes its section lookups read that
            // file; the static assignment stays for the rest of the run.
            ConfigurationProxy.Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = path }, System.Configuration.ConfigurationUserLevel.None);
            Assert.Equal("fast", ConfigurationProxy.GetNameValueSection("appSettings")?["Mode"]);
        }

        [Fact]
        public void U2_ConfigInfoTellsCipherFromPlainTextAndCannotDecryptWithoutKey()
        {
            Assert.True(ConfigInfo.IsDecrypted("plain value"));
            Assert.Equal("plain value", ConfigInfo.GetInfo("plain value"));
            var cipher = ConfigInfo.EncryptPublicKey("secret");
            // The cipher is 256 lower-case hex digits, 128 bytes. Upper-casing it makes
            // IsDecrypted true, so recognition depends on that lower-case form.
            Assert.Matches("^[0-9a-f]{256}$", cipher);
            Assert.False(ConfigInfo.IsDecrypted(cipher));
            Assert.True(ConfigInfo.IsDecrypted(cipher.ToUpperInvariant()));
            // The key material is not in the sources, so decrypting fails.
            Assert.ThrowsAny<Exception>(() => ConfigInfo.GetInfo(cipher));
        }

        [DataContract]
        public class Sample
        {
            [DataMember] public string Name { get; set; }
            [DataMember] public int Count { get; set; }
        }

        [Fact]
        public void U3_XmlSerializationRoundTrips()
        {
            // The "<" in the name must survive serialisation and come back unchanged.
            var xml = XmlUtil.ContractSerialize(new Sample { Name = "a<b", Count = 2 });
            var back = XmlUtil.ContractDeserialize<Sample>(xml);
            Assert.Equal("a<b", back.Name);
            Assert.Equal(2, back.Count);
            Assert.Null(XmlUtil.ContractDeserialize<Sample>(""));

            var path = Path.Combine(NewFolder(), "sample.xml");
            XmlUtil.Serialize(path, new Sample { Name = "file", Count = 5 });
            using (var stream = File.OpenRead(path))
            {
                Assert.Equal(5, XmlUtil.Deserialize<Sample>(stream).Count);
                // Another reader holds the file open with read sharing.
                Assert.Equal(5, XmlUtil.InterLockedDeserialize<Sample>(path, out _, "u3-sample").Count);
            }

            var previous = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, yet the dotted attributes still read as
            // 2.5 and 1.25, so these getters parse independently of culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml("<p v=\"2.5\" d=\"1.25\"><n>99999999999</n></p>");
                Assert.Equal(2.5m, XmlUtil.GetAttributeDecimal(doc.DocumentElement, "v", 0));
                Assert.Equal(1.25, XmlUtil.GetAttributeDouble(doc.DocumentElement, "d", 0));
                Assert.Same(doc.DocumentElement, XmlUtil.GetChildElement(doc, "p"));
                // 99999999999 is above Int32.MaxValue (2147483647), so GetInt32 falls back to the
                // default -1.
                Assert.Equal(-1, XmlUtil.GetInt32(XmlUtil.GetChildElement(doc.DocumentElement, "n"), -1));
                var js = new StringBuilder();
                var writer = new JsEncodeWriter(js);
                // Writes true in lower case, the char in single quotes, and 1.5 with a dot even
                // under de-DE, with nothing between them: "true'a'1.5".
                writer.WriteNative(true);
                writer.WriteNative('a');
                writer.WriteNative(1.5);
                Assert.Equal("true'a'1.5", js.ToString());
            }
            finally { Thread.CurrentThread.CurrentCulture = previous; }
        }

        [Fact]
        public void U4_HashesMatchKnownValues()
        {
            // The expected digests are fixed lower-case hex strings; any change to input handling
            // or to output case breaks them.
            Assert.Equal("cbf43926", CRC32.QuickComputeHash(" 123456789 "));
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", HashUtil.ComputeSha256Hex("abc"));
            // A text that already is a hash is passed through.
            Assert.Equal(HashUtil.ComputeSha256Hex("abc"), HashUtil.ComputeSha256Hex(HashUtil.ComputeSha256Hex("abc")));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HashUtil.ComputeAsciiMd5Hex("abc"));
        }

        [Fact]
        public void U5_RetryThreadsAndSleeper()
        {
            var calls = 0;
            // The delegate throws on calls 1 and 2 and returns on call 3, which fits within three
            // attempts, so Retry returns 3.
            var result = RetryUtil.Retry(3, TimeSpan.Zero, "flaky", () => ++calls < 3 ? throw new IOException("busy") : calls);
            Assert.Equal(3, result);
            calls = 0;
            // With two attempts and a delegate that always throws, exactly two calls are made
            // before the exception comes out.
            Assert.ThrowsAny<Exception>(() => RetryUtil.Retry(2, TimeSpan.Zero, "always", () => { calls++; throw new IOException("down"); }));
            Assert.Equal(2, calls);
            var handled = 0;
            // The handler passed last runs once over the three failing attempts.
            Assert.ThrowsAny<Exception>(() => RetryUtil.Retry(3, TimeSpan.Zero, "always", () => throw new IOException("down"), () => handled++));
            Assert.Equal(1, handled);

            var ran = new ManualResetEventSlim();
            ThreadUtil.Start("worker", () => ran.Set());
            Assert.True(ran.Wait(5000));
            Assert.True(ThreadUtil.WaitUntil(() => ran.IsSet, TimeSpan.FromSeconds(1)));
            using (var errors = new LogBuffer(typeof(ThreadUtil)))
            {
                var ended = new ManualResetEventSlim();
                Func<int> work = () => 1;
                // The async result's state is the delegate itself, and GenericEndInvoke must end
                // the call without logging that it was used.
                work.BeginInvoke(r => { ThreadUtil.GenericEndInvoke(r); ended.Set(); }, work);
                Assert.True(ended.Wait(5000));
                Assert.False(errors.HasText("GenericEndInvoke used"));
            }

            using (var sleeper = new Sleeper())
            {
                // A Wakeup scheduled after 100 ms must cut the 20-second Sleep short; the
                // 10-second bound leaves room for a slow machine.
                ThreadUtil.ScheduleToThreadPool(TimeSpan.FromMilliseconds(100), sleeper.Wakeup);
                var watch = System.Diagnostics.Stopwatch.StartNew();
                sleeper.Sleep(TimeSpan.FromSeconds(20));
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            }

            var queue = new BlockingQueue<int>();
            queue.AddBack(1);
            // AddFront puts 0 ahead of 1. After CompleteAdding, ToArray returns [0, 1] instead of
            // waiting for more.
            queue.AddFront(0);
            queue.CompleteAdding();
            Assert.Equal(new[] { 0, 1 }, queue.ToArray());
            // A consumer waiting on an empty queue ends when adding completes.
            var empty = new BlockingQueue<int>();
            var consumer = System.Threading.Tasks.Task.Run(() => empty.ToArray());
            // The pause lets the consumer start waiting in ToArray before adding completes; it
            // then returns an empty array.
            Thread.Sleep(100);
            empty.CompleteAdding();
            Assert.Empty(consumer.Result);

            var executor = new TaskExecutor("disposed");
            executor.Dispose();
            // Execute after Dispose must return without throwing.
            executor.Execute(() => { });
        }

        private class Resource : DisposableBase
        {
            public int Disposals;
            protected override void Dispose(bool disposing) => Disposals++;
        }

        [Fact]
        public void U6_DisposablesDisposeOnce()
        {
            var a = new Resource();
            var b = new Resource();
            // Wrap disposes a and b when the using block ends. The extra a.Dispose() leaves the
            // count at 1, and ThrowIfDisposed then throws ObjectDisposedException.
            using (Disposables.Wrap(a, b)) { }
            a.Dispose();
            Assert.Equal(1, a.Disposals);
            Assert.True(b.IsDisposed);
            Assert.Throws<ObjectDisposedException>(() => a.ThrowIfDisposed());
        }

        public interface ICalculator
        {
            int Divide(int a, int b);
            string Fail(string message);
        }

        private class Calculator : ICalculator
        {
            public int Divide(int a, int b) => a / b;
            public string Fail(string message) => throw new LocalizedException(message);
        }

        public class Factory
        {
            public int? Count { get; set; }
            /// <summary>
            /// Make has a parameterless overload returning null and a generic one returning its
            /// seed; the reflection call below with 5 must choose the generic one.
            /// </summary>
            public object Make() => null;
            public T Make<T>(T seed) => seed;
        }

        [Fact]
        public void U7_U17_ProxyLogsAndHidesInternalErrorsButPassesClientOnes()
        {
            var proxy = ExceptionHandlingProxy.Proxy<ICalculator>(new Calculator());
            Assert.Equal(2, proxy.Divide(4, 2));
            // A fault inside the target comes out with a generic message that begins "An error
            // occurred and was logged as ".
            var hidden = Assert.ThrowsAny<Exception>(() => proxy.Divide(1, 0));
            Assert.StartsWith("An error occurred and was logged as ", hidden.Message);
            var shown = Assert.Throws<LocalizedException>(() => proxy.Fail("Please log in again"));
            Assert.Equal("Please log in again", shown.Message);
            Assert.Equal(Environment.MachineName, ReflectionUtil.GetPropertyValue<string>(typeof(Environment), null, "MachineName"));
            Assert.True(ReflectionUtil.CallIfExists(typeof(GC), "Collect"));
            var factory = new Factory();
            Assert.Equal(5, ReflectionUtil.ExecuteMethodWithReturnValue<int>(factory, "Make", 5));
            ReflectionUtil.SafeSetValue(factory, typeof(Factory).GetProperty("Count"), 3);
            Assert.Equal(3, factory.Count);
            Assert.True(typeof(List<int>).Implements(typeof(IList<int>)));
        }

        [Fact]
        public void U8_FolderMonitorSeesNewFilesAndPartialStreamReadsAWindow()
        {
            var folders = new[] { NewFolder(), NewFolder() };
            using (var monitor = new MultipleFolderMonitor(folders, "*.txt"))
            {
                string seen = null;
                monitor.FileCreated += (s, e) => seen = e.FileName;
                File.WriteAllText(Path.Combine(folders[1], "new.txt"), "x");
                // A file created in the second folder is enough, so every listed folder is
                // watched; the wait may take up to 20 seconds.
                Assert.True(monitor.WaitForFileCreated(TimeSpan.FromSeconds(20)));
                Assert.Equal("new.txt", seen);
            }

            // Offset 2 and length 5 over "0123456789" expose only "23456".
            using (var partial = new PartialStream(new MemoryStream(Encoding.ASCII.GetBytes("0123456789")), 2, 5))
                Assert.Equal("23456", new StreamReader(partial).ReadToEnd());
            Assert.ThrowsAny<ArgumentException>(() => new PartialStream(new MemoryStream(new byte[4]), -1, 2));

            var tree = NewFolder();
            Directory.CreateDirectory(Path.Combine(tree, "sub"));
            File.WriteAllText(Path.Combine(tree, "sub", "f.txt"), "x");
            Directory.CreateDirectory(Path.Combine(tree, "sub", "deeper"));
            File.WriteAllText(Path.Combine(tree, "sub", "deeper", "g.txt"), "x");
            // GetFiles searches below the root: f.txt in sub and g.txt in sub/deeper make 2, and
            // the root itself holds none.
            Assert.Equal(2, DirectoryUtil.GetFiles(tree).Count());
            DirectoryUtil.DeleteFolderIfExists(tree);
            Assert.False(Directory.Exists(tree));
        }

        private class ReportAuthorizer : AuthorizerBase
        {
            public ReportAuthorizer(TimeSpan expiration) : base("report", expiration) { }
        }

        [Fact]
        public void U10_AuthorizerGrantsItemsToTokensUntilTheyExpire()
        {
            var authorizer = new ReportAuthorizer(TimeSpan.FromMinutes(5));
            var token = authorizer.Authorize("sales");
            Assert.True(authorizer.IsAuthorized("sales", token));
            Assert.False(authorizer.IsAuthorized("payroll", token));
            // Authorising another item with an existing token returns the same token, which then
            // grants both items.
            Assert.Equal(token, authorizer.Authorize("payroll", token));
            Assert.True(authorizer.IsAuthorized("payroll", token));
            Assert.False(authorizer.IsAuthorized("sales", "unknown"));

            // A 1 ms lifetime and a 20 ms sleep make the token expire before the check.
            var shortLived = new ReportAuthorizer(TimeSpan.FromMilliseconds(1));
            var old = shortLived.Authorize("sales");
            Thread.Sleep(20);
            Assert.False(shortLived.IsAuthorized("sales", old));
        }

        [Fact]
        public void U11_NetworkListsThisMachinesAddresses()
        {
            var addresses = Network.GetAllLocalIPv4Addresses().ToList();
            Assert.NotEmpty(addresses);
            Assert.All(addresses, a => Assert.True(System.Net.IPAddress.TryParse(a, out _)));
        }

        [Fact]
        public void U12_RegistryNodeSearchIsDepthFirstAndStopsAtNodesWithoutValues()
        {
            RegistryNode Node(string name, string value, params RegistryNode[] subKeys) => new RegistryNode
            {
                Name = name,
                KeyValues = value == null ? new List<RegistryKeyValue>() : new List<RegistryKeyValue> { new RegistryKeyValue { Name = "DriverDesc", Value = value } },
                SubKeys = subKeys.ToList()
            };
            // The tree: root (Root hub) has child a (Camera) over a1 (Webcam HD), and child b,
            // which has no values, over b1 (Webcam SD).
            var root = Node("root", "Root hub", Node("a", "Camera", Node("a1", "Webcam HD")), Node("b", null, Node("b1", "Webcam SD")));
            // The search walks root, a and a1, and returns a1, whose DriverDesc starts with
            // "Webcam".
            Assert.Equal("a1", root.FindNodeWithKeys(kv => kv.Value as string, v => v.StartsWith("Webcam")).Name);
            // b1 matches but lies under b, which has no values, so the search stops there and
            // returns null.
            Assert.Null(root.FindNodeWithKeys(kv => kv.Value as string, v => v == "Webcam SD"));
        }

        private class Account
        {
            [NotNull] public string Name { get; set; }
            [CollectionNotNullOrEmpty] public List<string> Roles { get; set; }
        }

        [Fact]
        public void U13_ValidatorsRejectBadValues()
        {
            IValidator Validator(string property) =>
                typeof(Account).GetProperty(property).GetCustomAttributes(typeof(ValidateAttributeBase), false).Cast<ValidateAttributeBase>().Single().Validator;

            Assert.False(Validator("Name").Validate("Name", null).Success);
            Assert.True(Validator("Name").Validate("Name", "x").Success);
            Assert.Equal("Property 'Roles' cannot be empty", Validator("Roles").Validate("Roles", new List<string>()).ErrorMessage);

            var unique = new CollectionMustHaveUniqueValuesOrNullValidator();
            // In [1,2,2,3,3,3] both 2 and 3 repeat; the message names 3 as three equal values.
            var result = unique.Validate("Ids", new[] { 1, 2, 2, 3, 3, 3 });
            Assert.False(result.Success);
            Assert.Contains("'3' : not unique, 3 values are the same", result.ErrorMessage);
            Assert.True(unique.Validate("Ids", new object[] { 1, null, null }).Success);

            // The length check fails "ab" without giving a message. The compound's result names
            // the property and the value.
            var compound = new CompoundValidator<string>(new DynamicValidator<string>((n, v) => v.Length > 2
                ? ValidationResult.ValidationSucess : new ValidationResult { Success = false }), new NotNullValidator<string>());
            var failed = compound.Validate("Code", "ab");
            Assert.Equal("Property 'Code' has an invalid value 'ab'", failed.ErrorMessage);
        }

        [Flags]
        private enum Access { None = 0, Read = 1, Write = 2, ReadWrite = 3 }

        private enum Shape { RoundedRectangle }

        [Fact]
        public void U14_CollectionsAndEnums()
        {
            // The items of the comma list "a,b,c" that are not in "b,a": only c.
            Assert.Equal("c", ListUtil.FindANotInB("a,b,c", "b,a"));
            // 2000 items come back as parts of 900, 900 and 200, each builder call seeing one part
            // of at most 900.
            Assert.Equal(new[] { 900, 900, 200 }, ListUtil.BuildAndAppend(Enumerable.Range(0, 2000).ToList(), l => new List<int> { l.Count }));
            // 3 is Read plus Write, so every defined member it contains is returned, None (0)
            // included.
            Assert.Equal(new[] { Access.None, Access.Read, Access.Write, Access.ReadWrite }, EnumUtil.ParseBitwiseEnumToArray<Access>(3));
            Assert.Equal("Rounded Rectangle", EnumUtil.EnumToSentence(Shape.RoundedRectangle));
            Assert.Equal("rounded_rectangle", EnumUtil.EnumToDbFieldName(Shape.RoundedRectangle));

            var single = new UnaryDictionary<string, int>("k", 1);
            Assert.Throws<NotSupportedException>(() => single.Add("x", 2));
            Assert.False(new OrderedConsumable<int>(new[] { 0, 1, 2 }).SetAsHead(i => i == 5));

            var abbreviator = new Abbreviator(id => id == 1 ? "Blood Pressure" : "Breathing Rate");
            abbreviator.Abbreviate(2);
            abbreviator.Abbreviate(1);
            // Although id 2 was abbreviated first, the abbreviations come back ordered 1, 2.
            Assert.Equal(new[] { 1, 2 }, abbreviator.Abbreviations.Select(a => a.Id));
        }

        [Fact]
        public void U15_MathDatesAndText()
        {
            Assert.Equal(5, MathUtil.Between(0, 5, 9));
            // -2.5 rounds away from zero to -3, where banker's rounding would give -2.
            Assert.Equal(-3, DoubleUtil.ArithmeticRound(-2.5));
            // Thirteen base-36 digits are refused with InvalidCastException.
            Assert.Throws<InvalidCastException>(() => MathUtil.FromBase36("ZZZZZZZZZZZZZ"));
            // 35 is Z in base 36, left-padded with zeros to six characters.
            Assert.Equal("00000Z", Log.GetLogCode(35));
            Assert.True(TimeSpanUtil.Between(TimeSpan.FromHours(12), TimeSpan.FromHours(8), TimeSpan.FromHours(17)));
            Assert.Equal(new DateTime(2026, 2, 28), DateTimeUtil.LastDayOfMonth(new DateTime(2026, 2, 10)).Date);
            var ex = Assert.ThrowsAny<Exception>(() => DateTimeUtil.ParseExact("13/45/2026", "MM/dd/yyyy"));
            // Month 13 and day 45 fail to parse, and the message quotes the text that did not
            // parse.
            Assert.Contains("Unable to parse '13/45/2026'", ex.Message);
        }

        [Fact]
        public void U16_ContextStorageKeepsValuesByKey()
        {
            ContextStorage<string>.SetCache("k", "cached", TimeSpan.FromMinutes(1));
            Assert.Equal("cached", ContextStorage<string>.GetCache("k"));
            ContextStorage<string>.FreeCache("k");
            Assert.False(ContextStorage<string>.ContainsCache("k"));
            ContextStorage<int>.SetValue("n", 7);
            Assert.Equal(7, ContextStorage<int>.GetValue("n"));
            Assert.NotEqual(ContextStorage<int>.CreateToken(), ContextStorage<int>.CreateToken());

            // With the first 100000 candidates taken, the next one is still handed out.
            var random = typeof(MathUtil).GetField("_random", BindingFlags.NonPublic | BindingFlags.Static);
            var previous = random.GetValue(null);
            // MathUtil's private static _random becomes a Counting, so token candidates come out
            // in order; the asserted token shows that they start at 100.
            random.SetValue(null, new Counting());
            try
            {
                // The keys 100 through 100099, written in base 36, fill the first 100000
                // candidates, so the first free one is 100100.
                for (var i = 0; i < 100000; i++)
                    ContextStorage<Counting>.SetCache(MathUtil.ToBase36(100 + i), new Counting(), TimeSpan.FromMinutes(1));
                Assert.Equal(MathUtil.ToBase36(100100), ContextStorage<Counting>.CreateToken());
            }
            finally { random.SetValue(null, previous); }
        }

        private class Counting : Random
        {
            private int _next;
            /// <summary>
            /// Ignores maxValue and returns minValue, then minValue + 1, and so on, one step per
            /// call.
            /// </summary>
            public override int Next(int minValue, int maxValue) => minValue + _next++;
        }

        [Fact]
        public void U17_RethrowKeepsTheExceptionTypeAndAddsContext()
        {
            var inner = new IOException("disk full");
            // Rethrow returns an exception of the same type, with the formatted text as its
            // message and the original as InnerException.
            var wrapped = inner.Rethrow("Saving '{0}' failed at {1}", "a.txt", 3);
            Assert.IsType<IOException>(wrapped);
            Assert.Equal("Saving 'a.txt' failed at 3", wrapped.Message);
            Assert.Same(inner, wrapped.InnerException);
            // With more placeholders than arguments, the pattern is kept unformatted in the
            // message.
            Assert.Contains("{0} {1}", inner.Rethrow("{0} {1}", 1).Message);
            Assert.Contains("a.json", inner.Rethrow(new { configPath = "a.json" }, "Load failed").Message);
        }
    }
}
