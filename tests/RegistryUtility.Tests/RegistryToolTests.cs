/*
 * Tests the static RegistryTool helpers and ComputerHelper against the product key
 * VNRegistry.JalsaNorPath and its Users and Task subtrees. Values can be set at the product key,
 * in a subkey named relative to it, or under a user's GUID, and the 64-bit and WOW6432 variants
 * work through explicit registry views. Dispose removes the test's values and the three keys it
 * may have created, and tolerates any that a test never made. The last test fixes how the ObjectTo
 * converters treat strings, numbers and null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldenor.Jalsanor.RegistryUtility;
using Microsoft.Win32;
using Xunit;

namespace Daldenor.Jalsanor.RegistryUtility.Tests
{
    /// <summary>
    /// Runs against Mono's real registry (files under /etc/mono/registry); every name is unique to
    /// the run and removed afterwards.
    /// </summary>
    public class RegistryToolTests : IDisposable
    {
        private readonly string _name = "Test_" + Guid.NewGuid().ToString("N");
        private readonly Guid _user = Guid.NewGuid();
        private readonly Guid _task = Guid.NewGuid();

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(VNRegistry.JalsaNorPath, true))
            {
                // The null-conditional covers a run in which the product key was never created.
                key?.DeleteValue(_name, false);
                key?.DeleteValue(VNRegistry.LocalComputer, false);
            }
            RegistryTool.DeleteKey(VNRegistry.JalsaNorPath + @"\" + _name);
            RegistryTool.DeleteKey(VNRegistry.JalsaNorUsersPath + @"\" + _user);
            RegistryTool.DeleteKey(VNRegistry.JalsaNorTaskPath + @"\" + _task);
        }

        [Fact]
        public void ValuesAtProductKeySubKeyAndUser()
        {
            RegistryTool.SetValue(_name, "root");
            // In the three-argument form the first string names a subkey below the product key,
            // and the int 5 comes back through ObjectToInt.
            RegistryTool.SetValue(_name, "inner", 5);
            // The GUID overload stores the value under that user's key.
            RegistryTool.SetValue(_user, _name, "user");

            Assert.Equal("root", RegistryTool.GetValue(_name));
            Assert.Equal(5, RegistryTool.ObjectToInt(RegistryTool.GetValue(_name, "inner")));
            Assert.Equal("user", RegistryTool.GetValue(_user, _name));

            // A null value or an empty name changes nothing.
            RegistryTool.SetValue(_name, null);
            RegistryTool.SetValue("", "x");
            Assert.Equal("root", RegistryTool.GetValue(_name));
            // An empty name reads as null, and so does a missing value in an existing subkey.
            Assert.Null(RegistryTool.GetValue(""));
            Assert.Null(RegistryTool.GetValue(_name, "missing"));
        }

        [Fact]
        public void EmptyUserIsIgnoredOnBothSides()
        {
            // Guid.Empty is skipped on write, so no key with its string appears under Users, and a
            // read for it returns null.
            RegistryTool.SetValue(Guid.Empty, _name, "nobody");

            Assert.DoesNotContain(Guid.Empty.ToString(), RegistryTool.GetRegistrySubKeys(VNRegistry.JalsaNorUsersPath));
            Assert.Null(RegistryTool.GetValue(Guid.Empty, _name));
        }

        [Fact]
        public void SixtyFourBitViewSetAndDelete()
        {
            // The value is written through the 64-bit view, and the check opens the key through
            // the same 64-bit helper.
            RegistryTool.SetValue64(_name, "leaf", "v64");
            using (var key = RegistryTool.GetOrCreateRegistryKey64(VNRegistry.JalsaNorPath + @"\" + _name, false))
                Assert.Equal("v64", key.GetValue("leaf"));

            RegistryTool.DeleteKey64(VNRegistry.JalsaNorPath + @"\" + _name);

            // This check opens the 64-bit view directly, independently of the helper under test.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                Assert.Null(key.OpenSubKey(VNRegistry.JalsaNorPath + @"\" + _name));
        }

        [Fact]
        public void SubKeysAreListedAndDeleteKeyRemovesTheTree()
        {
            string parent = VNRegistry.JalsaNorPath + @"\" + _name;
            // Writing to a and to b\c creates the keys in between; only the direct children a and
            // b are listed, and they are sorted because listing order is not part of the check.
            RegistryTool.SetValue(_name + @"\a", "v", 1);
            RegistryTool.SetValue(_name + @"\b\c", "v", 2);

            Assert.Equal(new[] { "a", "b" }, RegistryTool.GetRegistrySubKeys(parent).OrderBy(x => x));

            // DeleteKey removes the whole tree including the nested c, after which listing the
            // missing parent gives an empty result instead of an exception.
            RegistryTool.DeleteKey(parent);

            Assert.Empty(RegistryTool.GetRegistrySubKeys(parent));
            Assert.Null(RegistryTool.GetValue(_name + @"\b\c", "v"));
            RegistryTool.DeleteKey(parent); // a missing key does not throw
        }

        [Fact]
        public void TaskStateIsKeptPerTask()
        {
            // Key tells whether any state is stored and Value holds the state, so both are false
            // for an unknown task.
            Assert.Equal(new KeyValuePair<bool, bool>(false, false), RegistryTool.GetTaskState(_task));

            RegistryTool.SetTaskState(_task, true);
            Assert.Equal(new KeyValuePair<bool, bool>(true, true), RegistryTool.GetTaskState(_task));

            RegistryTool.SetTaskState(_task, false);
            Assert.Equal(new KeyValuePair<bool, bool>(true, false), RegistryTool.GetTaskState(_task));

            // Guid.Empty is ignored, so nothing is stored for it.
            RegistryTool.SetTaskState(Guid.Empty, true);
            Assert.False(RegistryTool.GetTaskState(Guid.Empty).Key);
        }

        [Fact]
        public void Wow6432ReadAndCopy()
        {
            RegistryTool.SetValue(_name, "wow");
            // GetRegKeyWOW6432 finds a value set at the product key, and a missing name gives
            // null.
            Assert.Equal("wow", RegistryTool.GetRegKeyWOW6432(_name));
            Assert.Null(RegistryTool.GetRegKeyWOW6432(_name + "_missing"));

            string source = VNRegistry.JalsaNorPath + @"\" + _name;
            // The source tree is written through the 32-bit view, with a DWORD value and a string
            // value in a nested key.
            using (var hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = hklm32.CreateSubKey(source + @"\Inner"))
            {
                key.SetValue("Dword", 7, RegistryValueKind.DWord);
                key.SetValue("Text", "t");
            }

            // The copy lands in the default view and keeps nested keys, values and value kinds, so
            // the DWORD stays a DWORD.
            RegistryTool.CopyFromWow6432Node(source);

            using (var copied = Registry.LocalMachine.OpenSubKey(source + @"\Inner"))
            {
                Assert.Equal(7, copied.GetValue("Dword"));
                Assert.Equal(RegistryValueKind.DWord, copied.GetValueKind("Dword"));
                Assert.Equal("t", copied.GetValue("Text"));
            }

            // Copying a source that does not exist creates nothing.
            RegistryTool.CopyFromWow6432Node(source + @"\Missing");
            Assert.Null(Registry.LocalMachine.OpenSubKey(source + @"\Missing"));
        }

        [Fact]
        public void LocalComputerId()
        {
            // With no LocalComputer value the id is Guid.Empty; a GUID written in B format, with
            // braces, parses, and unparsable text falls back to Guid.Empty.
            Assert.Equal(Guid.Empty, ComputerHelper.GetLocalComputerId());

            var id = Guid.NewGuid();
            RegistryTool.SetValue(VNRegistry.LocalComputer, id.ToString("B"));
            Assert.Equal(id, ComputerHelper.GetLocalComputerId());

            RegistryTool.SetValue(VNRegistry.LocalComputer, "not a guid");
            Assert.Equal(Guid.Empty, ComputerHelper.GetLocalComputerId());
        }

        [Fact]
        public void ObjectConversions()
        {
            // ObjectToBool parses text regardless of case, but the int 1 and null both give false.
            Assert.True(RegistryTool.ObjectToBool("TRUE"));
            Assert.False(RegistryTool.ObjectToBool(1));
            Assert.False(RegistryTool.ObjectToBool(null));

            // ObjectToInt gives 0 for fractional text and for null, in the same way as for missing
            // values.
            Assert.Equal(42, RegistryTool.ObjectToInt("42"));
            Assert.Equal(0, RegistryTool.ObjectToInt("4.2"));
            Assert.Equal(0, RegistryTool.ObjectToInt(null));

            var guid = Guid.NewGuid();
            // Both list converters split on the bar and drop empty parts; ObjectToGuids also drops
            // parts that are not GUIDs, and null gives an empty list.
            Assert.Equal(new[] { guid }, RegistryTool.ObjectToGuids($"a|{guid}||x"));
            Assert.Empty(RegistryTool.ObjectToGuids(null));

            Assert.Equal(new[] { "a", "b" }, RegistryTool.ObjectToStrings("a||b|"));
            Assert.Empty(RegistryTool.ObjectToStrings(null));
        }
    }
}
