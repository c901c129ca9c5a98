/*
 * Rewrites a stored spawnable-layout byte blob from any older version into the version 8 form,
 * then saves the result locally and optionally uploads it. UpgradeLayout reads the old stream and
 * writes the new one field by field in a single pass, so every read must match the old format
 * exactly or later fields misalign. Version checks decide which fields exist in the input and
 * which are filled with defaults. Each string and setting value is passed through ApplyXor before
 * it is written. UpgradeAndReplaceLayout chains the conversion with InternalFinalStep, which does
 * the file write and the Nexus upload.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Misc;
using BrabeMex.Startup;

namespace CreatorSpace
{
    /// <summary>
    /// All members are static, so the MonoBehaviour base is not used by the conversion itself.
    /// </summary>
    public class OldLayoutConverter : MonoBehaviour
    {
        public static async Task<byte[]> UpgradeLayout(byte v, byte[] oldLayoutData)
        {
            // Versions below 1 and version 8 itself come back as the same input array, with no
            // copy and no parsing.
            if (v < 1 || v == 8)
                return oldLayoutData;

            using MemoryStream memoryStream = new MemoryStream(oldLayoutData);
            using BinaryReader reader = new BinaryReader(memoryStream);
            //Write it all to the new stream
            using MemoryStream returnStream = new MemoryStream();
            await using (var writer = new BinaryWriter(returnStream))
            {
                byte[] idbytes = reader.ReadBytes(16);
                writer.Write(idbytes); //16
                // The stored version byte is consumed and discarded; the output always carries 8.
                reader.ReadByte(); //1
                writer.Write((byte)8);
                //Has the update flag
                bool updateFlag = v >= 5 ? reader.ReadBoolean() : false;
                writer.Write(updateFlag); //1

                //Obfuscate name, device name, and user ID
                string layoutName = v >= 6 ? reader.ReadString().ApplyXor() : reader.ReadString();
                writer.Write(layoutName.ApplyXor());

                //Layout center world                                                                                //12
                Vector3 layoutCenterWorld = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                writer.Write(layoutCenterWorld.x);
                writer.Write(layoutCenterWorld.y);
                writer.Write(layoutCenterWorld.z);
                // Layouts before v6 carry no fingerprint or master ID here, so the current
                // device's and account's values are stamped into the upgraded file.
                string localDeviceFingerprint = v >= 6 ? reader.ReadString().ApplyXor() : VXRLDeviceManager.DeviceFingerprint;
                writer.Write(localDeviceFingerprint.ApplyXor());
                string masterId = v >= 6 ? reader.ReadString().ApplyXor() : VXRAccount.NexusUserId;
                writer.Write(masterId.ApplyXor());

                int spawnableCount = reader.ReadInt32();
                writer.Write(spawnableCount);

                //Old master ID
                if (v >= 4 && v < 6)
                    for (int i = 0; i < spawnableCount; i++)
                        reader.ReadString();

                //Go through each spawnable
                for (int i = 0; i < spawnableCount; i++)
                {
                    //COMBINE the spawnableType, spawnableID, and an internal unique ID.
                    string combinedID = reader.ReadString();
                    combinedID = v >= 6 ? combinedID.ApplyXor() : combinedID;

                    // For v<3 the stored value is a SpawnableID and is mapped to the official
                    // list's key. On no match, FirstOrDefault yields a default entry whose Key is
                    // empty, so the unknown-spawnable ID is used instead.
                    if (v < 3)
                    {
                        var spawnable = OfficialSpawnableListHolder.Spawnables.FirstOrDefault(
                            x => x.Value.SpawnableID == combinedID);

                        combinedID = spawnable.Key; //actual Json ID
                        if (string.IsNullOrEmpty(combinedID)) combinedID = "internal:internal_unknown_spawnable";
                    }

                    writer.Write(combinedID.ApplyXor());

                    // Per-spawnable names exist only from v2 and the teacher flag only from v5;
                    // missing ones are written as an empty string and false.
                    string name = v >= 2 ? reader.ReadString() : "";
                    name = v >= 6 ? name.ApplyXor() : name;
                    writer.Write(name.ApplyXor()); //Name
                    bool onlySpawnOnTeacher = v >= 5 ? reader.ReadBoolean() : false;
                    writer.Write(onlySpawnOnTeacher); //Only spawn on teacher

                    //Position                                                                                       //12
                    Vector3 position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    writer.Write(position.x);
                    writer.Write(position.y);
                    writer.Write(position.z);

                    //Rotation                                                                                       //16
                    Quaternion rotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(),
                        reader.ReadSingle());
                    writer.Write(rotation.x);
                    writer.Write(rotation.y);
                    writer.Write(rotation.z);
                    writer.Write(rotation.w);

                    //Scale                                                                                          //4
                    float scale = reader.ReadSingle();
                    writer.Write(scale);

                    //Read Obfuscation Buffer Length (NEW: Added in v7) then      
                    //Read Obfuscated Byte Array and deserialize into a string[] using XOR and Photon serializer
                    int obfuscationBufferLength = v == 7 ? reader.ReadInt32() : 0;

                    //Check if this exists, otherwise we know its from an older version so you just need to read the settings buffer length
                    var settingsBufferLength =
                        (v == 7) && (obfuscationBufferLength != 0) ? obfuscationBufferLength : reader.ReadInt32();
                    // The settings-ID block length: v7 reads an extra int first, and if it is 0
                    // the next int is the length. For example, v7 bytes 0 then 40 give a 40-byte
                    // block, while other versions read only one int. A block that does not
                    // deserialize to string[] throws InvalidDataException and aborts the whole
                    // upgrade.
                    string[] settings =
                        PhotonSerialization.PhotonDeserialize(ReadLengthBlock(reader, settingsBufferLength)) as
                            string[] ?? throw new InvalidDataException();

                    for (int j = 0; j < settings.Length; j++)
                    {
                        string readString = v >= 6 ? settings[j].ApplyXor() : settings[j];
                        settings[j] = readString.ApplyXor(); // xor the strings so we know they are ready
                    }

                    // The ID array is re-serialized and length-prefixed, so the output never has
                    // v7's extra leading int.
                    var serializedSettingsStringArrayBytes = PhotonSerialization.PhotonSerialize(settings);

                    writer.Write(serializedSettingsStringArrayBytes.Length);
                    writer.Write(serializedSettingsStringArrayBytes);

                    //Serialize                                                                                     //arrayLen
                    for (int j = 0; j < settings.Length; j++)
                    {
                        // One length-prefixed value block follows per setting ID, in the same
                        // order as the IDs.
                        int settingLength = reader.ReadInt32();
                        object settingValue =
                            PhotonSerialization.PhotonDeserialize(ReadLengthBlock(reader, settingLength));

                        // Applies ApplyXor to the form just written and matches it against the
                        // known setting names to decide whether the value needs rewriting.
                        var settingId = settings[j].ApplyXor();
                        switch (settingId)
                        {
                            case "SpawnableUserFile":
                            case "SpawnableUserFileAudio":
                            case "SpawnableUserFileGif":
                            case "SpawnableUserFileImage":
                            case "SpawnableUserFileModel":
                            case "SpawnableUserFilePDF":
                            case "SpawnableUserFileQuiz":
                            case "SpawnableUserFileVideo":
                            {
                                // Only pre-v6 files have their file-setting values rewritten, and
                                // only when the value is an object array with at least two
                                // entries. Its first two strings go through ApplyXor; v6+ values
                                // are copied unchanged.
                                if (settingValue is object[] { Length: > 1 } assetObj && v < 6)
                                {
                                    assetObj[0] = ((string)assetObj[0]).ApplyXor(); // item name
                                    assetObj[1] = ((string)assetObj[1]).ApplyXor(); // item path
                                }

                                break;
                            }
                            // The case guard runs before the cast, so the cast only sees a
                            // non-empty object array from a pre-v6 file.
                            case "SpawnableStringSync" when settingValue is object[] { Length: > 0 } && v < 6:
                                ((object[])settingValue)[0] = ((string)((object[])settingValue)[0]).ApplyXor();
                                break;
                        }

                        // Every value is re-serialized and length-prefixed, whether or not it was
                        // changed.
                        var settingValueBytes = PhotonSerialization.PhotonSerialize(settingValue);
                        writer
                            .Write(settingValueBytes
                                .Length);
                        writer.Write(settingValueBytes);
                    }
                }

                //Final step dynamic status bytes
                byte[] newStatus = new byte[4];
                // Without a readable status block, the output still gets a length of 4 and four
                // zero bytes, so every v8 file ends with a status block.
                int newStatusLength = 4;
                //Only actual v8+ software versions and official v7 VXRLs may have the trailing status block. Older v7 VXRLs must not read these bytes as status.
                if (v >= 8 || (v == 7 && Version7HasReadableWireBlock(reader)))
                {
                    // ReadLengthBlock rejects a length larger than the bytes left, instead of
                    // returning a short array.
                    newStatusLength = reader.ReadInt32();
                    newStatus = ReadLengthBlock(reader, newStatusLength);
                }
                writer.Write(newStatusLength);
                writer.Write(newStatus);

                return returnStream.ToArray();
            }
        }

        /// <summary>
        /// Repeats UpgradeLayout's skip check, so unchanged versions cause no file write or upload.
        /// </summary>
        public static async Task UpgradeAndReplaceLayout(VXRLLayoutInfo oldLayoutInfo)
        {
            var ver = oldLayoutInfo.Version;
            if (ver < 1 || ver == 8)
                return;

            var newData = await UpgradeLayout(ver, oldLayoutInfo.Data);
            await InternalFinalStep(oldLayoutInfo.FileName, oldLayoutInfo.LocatedOnDevice, oldLayoutInfo.LocatedOnNexus, newData);
        }

        /// <summary>
        /// The local write happens first and does not depend on login. The upload is skipped when
        /// the layout is not on Nexus, no one is logged in, or the account is a demo.
        /// </summary>
        static async Task InternalFinalStep(string fileName, bool onDevice, bool onNexus, byte[] data)
        {
            if (onDevice) await File.WriteAllBytesAsync(Path.Combine(OfficialLayoutListHolder.DirectoryPath, fileName + ".vxrl"), data);
            if (!onNexus || !VXRAccount.Instance.IsLoggedIn || VXRAccount.Instance.IsLoggedInDemoAccount) return;

            WWWForm form = new WWWForm();
            string url = NorveVikLinks.NexusApiUrl + "/files/create";
            form.AddField("mime", "application/octet-stream");
            form.AddField("name", fileName + ".vxrl");
            form.AddField("path", "SpawnableLayouts");
            // The same bytes are sent as a multipart form to the files/create endpoint under
            // SpawnableLayouts, using the local file name plus .vxrl.
            form.AddBinaryData("data", data, fileName + ".vxrl", "application/octet-stream");

            using (UnityWebRequest request = UnityWebRequest.Post(url, form))
            {
                request.SetRequestHeader("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);
                var asyncOp = request.SendWebRequest();
                // Yields one frame at a time until the request finishes, so the request is not
                // disposed while it is still in flight.
                while (!asyncOp.isDone)
                    await Awaitable.NextFrameAsync();
            }
        }

        private static byte[] ReadLengthBlock(BinaryReader reader, int length)
        {
            var stream = reader.BaseStream;
            // Guards against negative lengths and lengths past the end. For example, with 10 bytes
            // left, a length of 12 throws EndOfStreamException.
            if (length < 0 || length > stream.Length - stream.Position)
                throw new EndOfStreamException();
            return reader.ReadBytes(length);
        }

        /// <summary>
        /// Peeks at the next int without consuming it: the stream position is restored whether the
        /// check passes or fails. Non-seekable streams and fewer than four remaining bytes count as
        /// no block.
        /// </summary>
        static bool Version7HasReadableWireBlock(BinaryReader reader)
        {
            var stream = reader.BaseStream;
            if (!stream.CanSeek) return false;
            var startPos = stream.Position;
            if (stream.Length - stream.Position < 4) return false;
            int wireLength = reader.ReadInt32();
            // The length is checked against the bytes after the int itself. For example, 20 bytes
            // left, of which 4 are the int, and a length of 16 is valid.
            bool valid = wireLength >= 0 && wireLength <= stream.Length - stream.Position;
            stream.Position = startPos;
            return valid;
        }
    }
}
