/*
 * Tests for the PLC layer, each building its own objects: ASComm servers that fail the licence
 * check, per-driver tag helpers that check addresses and convert Modbus address formats between
 * versions, and tag value and bit handling. Further tests cover XML and JSON loading that maps
 * older function names to current ones, and the file-name and path validators. Only the validator
 * test touches disk, and it removes the temporary folder it creates.
 */
using Cognex.PLC;
using Cognex.PLCDirect;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace RalveLix.Tests
{
    public class PLCDirectTests
    {
        /// <summary>
        /// Minimal storage for the active PLC type, so each server has some before StartComms is
        /// called.
        /// </summary>
        class ActiveType : IActivePLCType
        {
            public ASCommActivePLCType ActivePLCType { get; set; }
        }

        [Fact]
        public void ASCommServersAreRefusedByTheLicenceCheck()
        {
            // Each of the three server kinds must fail in the same way.
            foreach (ASPLCServer server in new ASPLCServer[] { new ASABLXServer(), new ASSIS7Server(), new ASMBMAServer() })
            {
                server.PLCAddress = "127.0.0.1";
                server.ActivePLCTypeStorage = new ActiveType();
                var client = new PLCClient { Server = server };

                // Address and type storage are set first; the assertions show that without a
                // licence the server neither connects nor lets the client create items.
                server.StartComms();

                Assert.False(server.Licensed);
                Assert.False(server.Connected);
                Assert.False(client.CreateOrUpdateItem(new IntTag { Name = "t", Address = "N7:0" }));
            }
        }

        [Theory]
        [InlineData("AB", "Program:Main.Counts[3]", true)]
        [InlineData("AB", "Bad Name", false)]
        [InlineData("AB", "Counts[1,,2]", false)]
        [InlineData("S7", "DB1.DBW10", true)]
        [InlineData("S7", "DB1.DBX10.3", false)]
        [InlineData("S7", "Z10", false)]
        [InlineData("MB", "40001", true)]
        [InlineData("MB", "40000", false)]
        [InlineData("MB", "40001.3", false)]
        [InlineData("MB", "H65535", true)]
        public void TagHelpersValidateAddresses(string driver, string address, bool valid)
        {
            // Any driver code other than AB or S7 gets the Modbus helper.
            PLCTagHelper helper = driver == "AB" ? new ABTagHelper() : driver == "S7" ? new S7TagHelper() : (PLCTagHelper)new MBTagHelper();
            // A valid address must leave the message empty and an invalid one must fill it, so the
            // result and the message are checked against each other; for example "40001" passes
            // and "40000" fails.
            Assert.Equal(valid, helper.ValidateAddress(new IntTag { Name = "t" }, address, out string message));
            Assert.Equal(valid, message == string.Empty);
        }

        [Fact]
        public void ModbusBitNumbersMoveUpFromVersionOne()
        {
            var helper = new MBTagHelper();
            // Going from version 1 to 2 raises the bit number by one (3 becomes 4); converting 2
            // to 2 leaves the address as it is.
            Assert.Equal("40001.4", helper.ConvertAddressFormat("40001.3", 1, 2));
            Assert.Equal("40001.3", helper.ConvertAddressFormat("40001.3", 2, 2));
            // The hex form is padded to four digits ("H5" becomes "H0005"), and the colon form
            // "61:12" becomes "60001:12".
            Assert.Equal("H0005.3", helper.ConvertAddressFormat("H5.3", 1, 2));
            Assert.Equal("60001:12", helper.ConvertAddressFormat("61:12", 1, 2));
        }

        [Fact]
        public void TagValuesBitsAndMatches()
        {
            var word = new IntTag();
            // Worked bits: 5 is 0101, setting bit 3 adds 8 for 13, and clearing bit 0 takes away 1
            // for 12.
            Assert.True(word.SetValue(5));
            Assert.True(word.SetValue(true, 3));
            Assert.Equal(13, Convert.ToInt32(word.Value));
            Assert.True(word.SetValue(false, 0));
            Assert.Equal(12, Convert.ToInt32(word.Value));
            // A bit write given the non-boolean value 7 is refused.
            Assert.False(word.SetValue(7, 2));
            // The match is true when 12, the current value, is among the listed values.
            Assert.True(word.MatchesList(1, 12));
            Assert.False(word.MatchesList(1, 2));

            var ints = new IntArrayTag { Elements = 3 };
            Assert.True(ints.SetValue(new object[] { 1, 2, 3 }));
            // The list holds arrays to compare with the three elements; a two-element array does
            // not match.
            Assert.True(ints.MatchesList(new[] { 0 }, new short[] { 1, 2, 3 }));
            Assert.False(ints.MatchesList(new short[] { 1, 2 }));
            // ClearValue fills every element with the default 7, and GetValueString prints the
            // elements as a bracketed list.
            ints.ClearValue("", 7);
            Assert.Equal("[7,7,7]", ints.GetValueString());

            var text = new StringTag();
            // For a string tag, the first argument is the value it is cleared to.
            text.ClearValue("none", 0);
            Assert.Equal("none", text.GetValue());

            // Chars come in swapped pairs; an odd count keeps the first char of the last pair.
            Assert.Equal(new[] { 'B', 'A', 'D' }, new MBTagHelper().CharArrayFromString("ABCD", 3));

            // An S7 string: allocated length, used length, then the text.
            var s7 = new StringTag { Address = "DB1.DBB10[4]", PLC = new PLCClient { Server = new ASSIS7Server() } };
            // The address's [4] sets the allocated length, so "ABCDEF" is cut to four characters,
            // and both header values read 4.
            Assert.True(s7.SetValue("ABCDEF"));
            Assert.Equal(new[] { (char)4, (char)4, 'A', 'B', 'C', 'D' }, (char[])s7.GetValue());
            // A used length of 2 makes the value "XY", and the padding after it is dropped.
            Assert.True(s7.SetValue(new object[] { (char)4, (char)2, 'X', 'Y', '\0', '\0' }));
            Assert.Equal("XY", s7.Value);
        }

        [Fact]
        public void TagsRoundTripThroughXmlAndJsonWithOldFunctionNames()
        {
            var client = new ApplicationPLCClient();
            // The old stored name "SettingsFileName" loads as JobNumber, as the next assertion
            // checks.
            client.Inputs.Add(new IntTag { Name = "job", Address = "D100", StoredFunction = "SettingsFileName" });
            client.Outputs.Add(new CharArrayTag { Name = "serial", Address = "D200", Elements = 8, Function = TagFunction.PartSerialNumber });
            Assert.Equal(TagFunction.JobNumber, client.Inputs[0].Function);

            var serializer = new XmlSerializer(typeof(ApplicationPLCClient));
            var writer = new StringWriter();
            serializer.Serialize(writer, client);
            // Swapping in the older name "ImageFileName" checks that loading maps it back to
            // PartSerialNumber, while the subclass and the Elements count survive the round trip.
            var xml = writer.ToString().Replace("Function=\"PartSerialNumber\"", "Function=\"ImageFileName\"");
            var loaded = (ApplicationPLCClient)serializer.Deserialize(new StringReader(xml));
            Assert.IsType<CharArrayTag>(loaded.Outputs[0]);
            Assert.Equal(8, loaded.Outputs[0].Elements);
            Assert.Equal(TagFunction.PartSerialNumber, loaded.Outputs[0].Function);

            var old = "<ApplicationPLCClient><Inputs><Tag xsi:type=\"IntArrayTag\" Name=\"a\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Elements>4</Elements></Tag></Inputs></ApplicationPLCClient>";
            var serializerWithOldElements = new XmlSerializer(typeof(ApplicationPLCClient));
            // Unrecognised XML elements are handed to the tag being read; that is how the child
            // element's value of 4 ends up in Elements.
            serializerWithOldElements.UnknownElement += (s, e) => ((Tag)e.ObjectBeingDeserialized).OnUnknownElementFound(e.Element.Name, e.Element);
            Assert.Equal(4, ((ApplicationPLCClient)serializerWithOldElements.Deserialize(new StringReader(old))).Inputs[0].Elements);

            // TypeNameHandling.Auto writes a type name when the runtime type differs from the
            // declared Tag, so reading restores the IntTag subclass.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            // The older name "SettingsFileEcho" is expected to read back as JobNumberEcho.
            var json = JsonConvert.SerializeObject(client.Inputs[0], typeof(Tag), settings).Replace("JobNumber", "SettingsFileEcho");
            var tag = JsonConvert.DeserializeObject<Tag>(json, settings);
            Assert.Equal(("job", "D100", TagFunction.JobNumberEcho), (tag.Name, tag.Address, tag.Function));
        }

        [Fact]
        public void FileNameAndPathValidators()
        {
            // Validate returns an empty string on success and a message otherwise, including when
            // the value is not a string.
            Assert.Equal("", new FileNameValidationHelper().Validate("job1.xml", null));
            Assert.StartsWith("Cannot contain any of '", new FileNameValidationHelper().Validate("a/b", null));
            Assert.Equal("Value is not a string", new FileNameValidationHelper().Validate(5, null));

            // A unique temporary folder whose "sub" folder does not exist yet; validating the path
            // creates it, as the next assertion checks.
            var dir = Path.Combine(Path.GetTempPath(), "ralvelix-" + Guid.NewGuid().ToString("N"), "sub");
            Assert.Equal("", new PathValidationHelper().Validate(dir, null));
            Assert.True(Directory.Exists(dir));
            Assert.Equal("Path is not valid", new PathValidationHelper().Validate("\0", null));
            Assert.Equal("Path is not a string", new PathValidationHelper().Validate(null, null));
            // Deletes the unique parent folder, so "sub" goes with it.
            Directory.Delete(Path.GetDirectoryName(dir), true);
        }
    }
}
