/*
 * Tests the smart tag library through TestModule, which defines a word-list tag and a custom tag
 * whose handlers append to Seen. Tests can then check both what Office would receive and which
 * module events fired. TestRecognizer and TestAction are the COM-facing classes built on that
 * module, and ResetSharedModule clears the static module they share so each test starts with a new
 * TestModule. TestSite records each committed tag as 'name start length'. Further tests cover
 * registry keys, OBDELIXLocalizedList's per-culture properties, design-time naming and code
 * generation, and the installer hooks.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Configuration.Install;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using ObroVik.SmartTag;
using Xunit;

namespace PRINONIA.Tests
{
    /// <summary>A module with one list-kind tag and one custom-kind tag.</summary>
    public class TestModule : OBDELIXSmartTagModule
    {
        /// <summary>
        /// Every tag and action below is created with this container, and GetContainer hands it
        /// back.
        /// </summary>
        private readonly IContainer components = new Container();
        public readonly OBDELIXSmartTag Fruit, Code;
        public readonly OBDELIXSmartTagAction Eat, Run;
        /// <summary>
        /// Seen logs module events in order as 'needed', 'recognize &lt;text&gt;', 'click
        /// &lt;tag&gt; &lt;text&gt; &lt;locale&gt; &lt;app&gt;' and 'init &lt;app&gt;'.
        /// </summary>
        public readonly List<string> Seen = new List<string>();

        public TestModule()
        {
            Fruit = new OBDELIXSmartTag(components);
            Fruit.OBDELIXTag = "fruit";
            // Words are matched regardless of case, as the commits for 'apple' and 'PEAR' in the
            // tests show.
            Fruit.RecognizedWords.Add("Apple");
            Fruit.RecognizedWords.Add("pear");
            Fruit.Caption.Add(0, "Fruit");
            Eat = new OBDELIXSmartTagAction(components);
            Eat.OBDELIXTag = "eat";
            Eat.Caption.Add(0, "Eat");
            // Locale 0 is the fallback for locales without their own caption, as the 1033 lookup
            // returning 'Eat' shows.
            Eat.Caption.Add(1031, "Essen");
            Fruit.Actions.Add(Eat);
            // ActionNeeded is seen when a verb count is asked for this tag.
            Fruit.ActionNeeded += delegate { Seen.Add("needed"); };

            Code = new OBDELIXSmartTag(components);
            Code.OBDELIXTag = "code";
            // With ktCustom the tag has no word list and is committed only through its Recognize
            // handler.
            Code.Kind = OBDELIXSmartTagKindType.ktCustom;
            Code.Recognize += (sender, e) =>
            {
                Seen.Add("recognize " + e.Text);
                int at = e.Text.IndexOf("X-1");
                // Three commits per call; only the first, at the 1-based position of 'X-1' with
                // length 3, is expected to reach the site, while start 0 and length 0 are dropped.
                e.CommitProc(at + 1, 3);
                e.CommitProc(0, 3);
                e.CommitProc(at + 1, 0);
            };
            Run = new OBDELIXSmartTagAction(components);
            Run.OBDELIXTag = "run";
            Code.Actions.Add(Run);
            foreach (OBDELIXSmartTagAction action in new[] { Eat, Run })
                action.Click += (sender, e) => Seen.Add("click " + ((OBDELIXSmartTagAction)sender).OBDELIXTag + " " + e.Text + " " + e.LocaleID + " " + e.AppName);

            // The namespace prefixes every tag name, giving 'urn:test#fruit' and 'urn:test#code'.
            NamespaceURI = "urn:test";
            LibraryName.Add(0, "Test library");
            LibraryName.Add(1033, "Test library (US)");
            Description.Add(0, "Finds test words");
            OnRecognizerInitialize += (sender, app) => Seen.Add("init " + app);
        }

        public override IContainer GetContainer()
        {
            return components;
        }
    }

    /// <summary>
    /// These GUIDs name the registry keys written when the classes are registered.
    /// </summary>
    [System.Runtime.InteropServices.Guid("0D0C1A7E-0000-4000-8000-000000000001")]
    public class TestRecognizer : OBDELIXSmartTagRecognizerImpl
    {
        /// <summary>
        /// The module type goes to the base class, and impl.SmartTagModule is then a TestModule
        /// once the shared module has been reset.
        /// </summary>
        public TestRecognizer() : base(typeof(TestModule)) { }
    }

    [System.Runtime.InteropServices.Guid("0D0C1A7E-0000-4000-8000-000000000002")]
    public class TestAction : OBDELIXSmartTagActionImpl
    {
        public TestAction() : base(typeof(TestModule)) { }
    }

    /// <summary>A design-time root for a module, which Mono's designer host needs.</summary>
    public class TestRootDesigner : ComponentDesigner, IRootDesigner
    {
        /// <summary>
        /// Only the default view technology, and no actual view, is needed for DesignSurface to
        /// load a module as its root component.
        /// </summary>
        public ViewTechnology[] SupportedTechnologies { get { return new[] { ViewTechnology.Default }; } }
        public object GetView(ViewTechnology technology) { return null; }
    }

    [Designer(typeof(TestRootDesigner), typeof(IRootDesigner))]
    public class DesignedModule : OBDELIXSmartTagModule
    {
    }

    public class ShimModule : TestModule
    {
        /// <summary>
        /// UseShim set to true is expected to make registration skip the recognizer key.
        /// </summary>
        public ShimModule() { UseShim = true; }
    }

    /// <summary>What Office hands a recognizer: a site that takes committed tags.</summary>
    public class TestSite : ISmartTagRecognizerSite2
    {
        public readonly List<string> Commits = new List<string>();
        public ISmartTagProperties GetNewPropertyBag() { return null; }
        public void CommitSmartTag(string name, int start, int length, ISmartTagProperties properties) { Commits.Add(name + " " + start + " " + length); }
        /// <summary>
        /// Both commit methods record the same way, so tests read Commits whichever one the
        /// recognizer calls.
        /// </summary>
        public int CommitSmartTag2(string name, int start, int length, ISmartTagProperties properties) { CommitSmartTag(name, start, length, properties); return 0; }
    }

    public class SmartTagTests
    {
        /// <summary>Each test starts with no shared module, as a new Office process would.</summary>
        internal static void ResetSharedModule()
        {
            // OBDELIXSmartTagGlobal is not public, so its static SmartTagModule field is cleared
            // by reflection. The next recognizer or action then builds its own module from its
            // type.
            typeof(OBDELIXSmartTagModule).Assembly.GetType("ObroVik.SmartTag.OBDELIXSmartTagGlobal")
                .GetField("SmartTagModule").SetValue(null, null);
        }

        [Fact]
        public void RecognizerCommitsListWordsAndCustomMatches()
        {
            ResetSharedModule();
            var impl = new TestRecognizer();
            var module = (TestModule)impl.SmartTagModule;
            ISmartTagRecognizer recognizer = impl;
            TestSite site = new TestSite();

            recognizer.Recognize("An apple, a PEAR and an Apple. Code X-1.", IF_TYPE.IF_TYPE_PARA, 0, site);

            // In 'An apple, a PEAR and an Apple. Code X-1.', 'apple' at index 3 is committed as 4,
            // 'Apple' at 24 as 25, 'PEAR' at 12 as 13 and 'X-1' at 36 as 37. Commits are grouped
            // by recognized word in list order, so both forms of the first word come before
            // 'PEAR', and list tags before the custom one.
            Assert.Equal(new[] { "urn:test#fruit 4 5", "urn:test#fruit 25 5", "urn:test#fruit 13 4", "urn:test#code 37 3" }, site.Commits);
            // The custom tag's handler runs once for the call and sees the whole text.
            Assert.Equal("recognize An apple, a PEAR and an Apple. Code X-1.", module.Seen.Single());

            TestSite site2 = new TestSite();
            ((ISmartTagRecognizer2)impl).Recognize2("X-1 pear", IF_TYPE.IF_TYPE_PARA, 1033, site2, "Word", null);
            Assert.Equal(new[] { "urn:test#fruit 5 4", "urn:test#code 1 3" }, site2.Commits);
        }

        [Fact]
        public void RecognizerNamesFallBackToLocaleZero()
        {
            ResetSharedModule();
            var impl = new TestRecognizer();
            ISmartTagRecognizer recognizer = impl;
            // Tag indexes are 1-based: 2 is the second tag and 3 is past the end, which gives
            // null.
            Assert.Equal(2, recognizer.SmartTagCount);
            Assert.Equal("urn:test#code", recognizer.get_SmartTagName(2));
            Assert.Null(recognizer.get_SmartTagName(3));
            // 1033 has its own name; 1036 has none and falls back to locale 0.
            Assert.Equal("Test library (US)", recognizer.get_Name(1033));
            Assert.Equal("Test library", recognizer.get_Name(1036));
            Assert.Equal("Finds test words", recognizer.get_Desc(1033));
            Assert.Equal(typeof(TestRecognizer).FullName, recognizer.ProgId);
            ((ISmartTagRecognizer2)impl).SmartTagInitialize("Excel");
            Assert.Equal("init Excel", ((TestModule)impl.SmartTagModule).Seen.Single());
        }

        [Fact]
        public void ActionsAnswerVerbsAndInvokeTheRightClick()
        {
            ResetSharedModule();
            var impl = new TestAction();
            var module = (TestModule)impl.SmartTagModule;
            ISmartTagAction action = impl;

            // Asking a tag's verb count raises its ActionNeeded; an unknown tag has no verbs.
            Assert.Equal(1, action.get_VerbCount("urn:test#fruit"));
            Assert.Equal("needed", module.Seen.Single());
            Assert.Equal(0, action.get_VerbCount("urn:test#none"));
            // Verb IDs encode tag and action position: 101 is the first tag's first action and 201
            // the second tag's first action.
            Assert.Equal(101, action.get_VerbID("urn:test#fruit", 1));
            Assert.Equal(201, action.get_VerbID("urn:test#code", 1));
            // A caption uses the requested locale when it has one (1031) and locale 0 otherwise
            // (1033).
            Assert.Equal("Essen", action.get_VerbCaptionFromID(101, "Word", 1031));
            Assert.Equal("Eat", ((ISmartTagAction2)impl).get_VerbCaptionFromID2(101, "Word", 1033, null, "", "", null));
            Assert.Equal("run", action.get_VerbNameFromID(201));
            Assert.Equal("Fruit", action.get_SmartTagCaption(1, 1033));
            Assert.Equal("Test library", action.get_Name(1036));

            // InvokeVerb has no locale argument and its click reports locale 0. InvokeVerb2 passes
            // 1031 through. Each call reaches only the action whose ID it names.
            action.InvokeVerb(201, "Word", null, null, "X-1", "");
            ((ISmartTagAction2)impl).InvokeVerb2(101, "Excel", null, null, "apple", "R1C1", 1031);

            // Only the first get_VerbCount raised ActionNeeded; the unknown-tag count and the
            // later lookups added nothing to Seen.
            Assert.Equal(new[] { "needed", "click run X-1 0 Word", "click eat apple 1031 Excel" }, module.Seen);
        }

        [Fact]
        public void RegistrationWritesAndRemovesTheSmartTagKeys()
        {
            string recognizerKey = @"Software\Microsoft\Office\Common\Smart Tag\Recognizers\{0D0C1A7E-0000-4000-8000-000000000001}";
            string actionKey = @"Software\Microsoft\Office\Common\Smart Tag\Actions\{0D0C1A7E-0000-4000-8000-000000000002}";
            OBDELIXSmartTagRecognizerImpl.Register(typeof(TestRecognizer));
            OBDELIXSmartTagActionImpl.Register(typeof(TestAction));

            // Module registration writes the recognizer and action keys under the current user,
            // named by the classes' GUIDs, and unregistering deletes them.
            OBDELIXSmartTagModule.OBDELIXSmartTagRegister(typeof(TestModule), typeof(TestRecognizer), typeof(TestAction));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(recognizerKey));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(actionKey));

            OBDELIXSmartTagModule.OBDELIXSmartTagUnregister(typeof(TestModule), typeof(TestRecognizer), typeof(TestAction));
            Assert.Null(Registry.CurrentUser.OpenSubKey(recognizerKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(actionKey));

            // With UseShim the recognizer key is not written.
            OBDELIXSmartTagModule.OBDELIXSmartTagRegister(typeof(ShimModule), typeof(TestRecognizer), typeof(TestAction));
            Assert.Null(Registry.CurrentUser.OpenSubKey(recognizerKey));
        }

        [Fact]
        public void LocalizedListHasAWritablePropertyPerKnownCulture()
        {
            OBDELIXLocalizedList list = new OBDELIXLocalizedList();
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(list);
            // The 1033 property is named EnglishUnitedStates. Setting and getting it goes through
            // the list's locale index, and after ResetValue that index reads as an empty string.
            PropertyDescriptor english = properties["EnglishUnitedStates"];
            english.SetValue(list, "Hello");
            Assert.Equal("Hello", list[1033]);
            Assert.Equal("Hello", english.GetValue(list));
            english.ResetValue(list);
            Assert.Equal("", list[1033]);
            // For two more locale IDs the property is found by the culture's DisplayName, showing
            // properties exist beyond the named English one.
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures).Where(c => c.LCID == 1056 || c.LCID == 1071))
            {
                PropertyDescriptor p = properties.Cast<PropertyDescriptor>().Single(d => d.DisplayName == culture.DisplayName);
                p.SetValue(list, culture.Name);
                Assert.Equal(culture.Name, list[culture.LCID]);
            }

            // Wrappers around a caller's list that are dropped and collected leave it alone.
            SortedList shared = new SortedList { { 1033, "Hi" } };
            // Building the wrappers inside a separate delegate leaves no local in this method
            // referring to them. GC.Collect and WaitForPendingFinalizers can then finalize all 100
            // before the list is checked.
            new Action(() => { for (int i = 0; i < 100; i++) new OBDELIXLocalizedList(shared); })();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal("Hi", shared[1033]);
        }

        [Fact]
        public void DesignerNamesActionsAndSerializerAddsNonBlankCaptions()
        {
            // The designer host can load DesignedModule only through its root designer. The
            // action's tag is then expected to be derived from the component name as
            // MySmartTagAction1.
            DesignSurface surface = new DesignSurface();
            surface.BeginLoad(typeof(DesignedModule));
            IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            OBDELIXSmartTag tag = (OBDELIXSmartTag)host.CreateComponent(typeof(OBDELIXSmartTag), "smartTag1");
            OBDELIXSmartTagAction action = (OBDELIXSmartTagAction)host.CreateComponent(typeof(OBDELIXSmartTagAction), "abcSmartTagAction1");
            Assert.Equal("MySmartTagAction1", action.OBDELIXTag);
            tag.Caption.Add(0, "Dial");
            // A caption of only spaces is expected to be left out of the generated code.
            tag.Caption.Add(1033, "  ");

            DesignerSerializationManager manager = new DesignerSerializationManager(surface);
            // Mono's System.Design does not register its CodeDom provider by itself.
            ((IDesignerSerializationManager)manager).AddSerializationProvider((IDesignerSerializationProvider)Activator.CreateInstance(
                typeof(CodeDomSerializer).Assembly.GetType("System.ComponentModel.Design.Serialization.CodeDomSerializationProvider"), true));
            using (manager.CreateSession())
            {
                CodeDomSerializer serializer = (CodeDomSerializer)manager.GetSerializer(typeof(OBDELIXSmartTag), typeof(CodeDomSerializer));
                CodeStatementCollection statements = (CodeStatementCollection)serializer.Serialize(manager, tag);
                // Only Add calls are counted. Exactly one is expected, with 'Dial' as its second
                // argument, so the blank 1033 caption produced no statement.
                CodeMethodInvokeExpression[] adds = statements.OfType<CodeExpressionStatement>().Select(s => s.Expression)
                    .OfType<CodeMethodInvokeExpression>().Where(m => m.Method.MethodName == "Add").ToArray();
                Assert.Single(adds);
                Assert.Equal("Dial", ((CodePrimitiveExpression)adds[0].Parameters[1]).Value);
            }
        }

        [Fact]
        public void InstallerHooksReachTheModule()
        {
            OBDELIXSmartTagInstaller installer = new OBDELIXSmartTagInstaller();
            // The installer's private stModule field holds the module whose events its hooks
            // raise.
            OBDELIXSmartTagModule module = (OBDELIXSmartTagModule)typeof(OBDELIXSmartTagInstaller)
                .GetField("stModule", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(installer);
            var seen = new List<string>();
            // The context passed to OnAfterInstall is compared with installer.Context, which is
            // set below before any hook runs.
            module.OnAfterInstall += (s, c) => seen.Add("after " + (c == installer.Context));
            module.OnBeforeUninstall += (s, c) => seen.Add("uninstall");
            module.OnBeforeRollback += (s, c) => seen.Add("rollback");
            installer.Context = new InstallContext();
            IDictionary state = new Hashtable();

            foreach (string hook in new[] { "OnAfterInstall", "OnBeforeRollback", "OnBeforeUninstall" })
                typeof(Installer).GetMethod(hook, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { state });

            Assert.Equal(new[] { "after True", "rollback", "uninstall" }, seen);
        }
    }
}
