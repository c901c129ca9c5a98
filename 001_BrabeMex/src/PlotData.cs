/*
 * Converts a plot's settings and its points to a compact byte array and back. Serialize writes a
 * flag byte first, with bits for validity, Z axis, negative range, plot color, mark color and the
 * three labels. After it come the name, the optional colors, per-axis scale, mark spacing and
 * limits, the optional labels, a point count and then each point. Deserialize reads the same
 * fields in the same order and skips whatever a flag marks as absent. Floats and ints go through
 * BitConverter in the machine's byte order, and strings go as a length byte followed by two bytes
 * per char. DataPoint has its own format for a single point, and DeepCopy gives a plot its own
 * points array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WebSocketSharp;

/// <summary>
/// There a lot of string encoding going on here. I will guess that Serializing a byte array should still be the fastest way to send data through Photon anyways
/// </summary>
[Serializable]
public struct PlotData
{
    /// <summary>
    /// Only deserialized from byte array. Not supposed to be sent from code
    /// </summary>
    public bool IsValid;
    /// <summary>
    /// When false, the Z scale, the Z mark spacing, the Z limit, the Z label and every point's z
    /// coordinate are left out of the bytes, and they read back as zero or null.
    /// </summary>
    public bool HasZAxis;
    /// <summary>
    /// Stored only as header bit 2; nothing else in the encoding depends on it.
    /// </summary>
    public bool HasNegative;
    /// <summary>
    /// Must be non-null for Serialize, which writes its Length as the point count; slots whose
    /// Valid is false take one byte each.
    /// </summary>
    public DataPoint[] Points;

    /// <summary>
    /// Should be in ' -- X' format, where X is some number. This is to be compatible with Utilities.Plotting.AbstractPlot
    /// </summary>
    public string Name;

    /// <summary>
    /// Scales the points in <see cref="Points"/> to the correct positions
    /// </summary>
    public float XScale;
    public float YScale;
    public float ZScale;

    /// <summary>
    /// How far apart to space the marks on the axes (distance will always be linear).
    /// </summary>
    public float XMarks;
    public float YMarks;
    public float ZMarks;

    /// <summary>
    /// The maximum value allowed in this plot on the given axes
    /// </summary>
    public float LimX;
    public float LimY;
    public float LimZ;

    /// <summary>
    /// Null means no color is sent and the header bit stays clear; only red, green and blue are
    /// written, so a color read back has alpha 1.
    /// </summary>
    public Color? PlotColor;
    public Color? MarkColor;

    /// <summary>
    /// Null or empty labels are not sent and come back null; a sent label may hold at most 255
    /// chars, the limit of its length byte.
    /// </summary>
    public string XLabel;
    public string YLabel;
    public string ZLabel;
    
    /// <summary>
    /// Scratch buffers shared by every read; each helper converts the bytes right after filling its
    /// buffer, so the value is taken before the next read reuses it.
    /// </summary>
    private static readonly byte[] FloatBuffer = new byte[sizeof(float)];
    private static readonly byte[] IntBuffer = new byte[sizeof(int)];
    private static readonly byte[] CharBuffer = new byte[sizeof(char)];

    /// <summary>
    /// Reads the next four bytes as a float and throws if fewer remain, instead of returning a
    /// partial value.
    /// </summary>
    private static float ReadFloat(ref MemoryStream stream)
    {
        if (stream.Read(FloatBuffer, 0, sizeof(float)) < sizeof(float))
        {
            throw new ArgumentException("Ran out of stream while reading a float!");
        }
        
        return BitConverter.ToSingle(FloatBuffer, 0);
    }
    
    private static int ReadInt(ref MemoryStream stream)
    {
        if (stream.Read(IntBuffer, 0, sizeof(int)) < sizeof(int))
        {
            throw new ArgumentException("Ran out of stream while reading an int!");
        }
        
        return BitConverter.ToInt32(IntBuffer, 0);
    }

    /// <summary>
    /// Pulls all count * 2 bytes into one block first, so a short stream fails before any char is
    /// built, then decodes them pair by pair; the byte count caps a string at 255 chars, which is
    /// 510 bytes.
    /// </summary>
    private static char[] ReadCharArray(ref MemoryStream stream, byte count)
    {
        var toReserve = count * sizeof(char);
        var toReserveBuffer = new byte[toReserve];
        if (stream.Read(toReserveBuffer, 0, toReserve) < toReserve)
        {
            throw new ArgumentException("Ran out of stream while reading an array of characters!");
        }

        var tempStream = new MemoryStream(toReserveBuffer);
        var toReturn = new char[count];
        
        for (var i = 0; i < count; i++)
        {
            if (tempStream.Read(CharBuffer, 0, sizeof(char)) < sizeof(char))
            {
                throw new ArgumentException("Something went wrong with the secondary stream while decoding a char array!");
            }
            
            toReturn[i] = BitConverter.ToChar(CharBuffer, 0);
        }
        return toReturn;
    }
    /// <summary>
    /// Returns a boxed PlotData: a zero header gives a default value with IsValid false, any other
    /// header is decoded field by field in the order Serialize wrote it, and a truncated stream
    /// throws ArgumentException.
    /// </summary>
    public static object Deserialize(byte[] dataIn)
    {
        Debug.Log($"decoding {dataIn.Length} bytes");
        var stream = new MemoryStream(dataIn);

        var header = (byte)stream.ReadByte();
        var toReturn = new PlotData();
        if (header == 0)
        {
            Debug.Log("invalid plot received");
            return toReturn;
        }
        
        // BitArray numbers bits from the least significant one, so bits[1] is the 0b_0000_0010
        // Z-axis flag; a header of 0b_0000_1011 means valid, with a Z axis and a plot color.
        var bits = new BitArray(new []{ header });

        toReturn.IsValid = true;
        // The name follows the header directly as a length byte and two bytes per char, so "Ab"
        // takes 1 + 4 bytes.
        var nameLength = (byte)stream.ReadByte();
        toReturn.Name = new string(ReadCharArray(ref stream, nameLength));
        toReturn.HasZAxis = bits[1];
        toReturn.HasNegative = bits[2];
        // Black only marks the color as present; the real values are read just below.
        toReturn.PlotColor = bits[3] ? Color.black : null;
        toReturn.MarkColor = bits[4] ? Color.black : null;
        var hasXLabel = bits[5];
        var hasYLabel = bits[6];
        var hasZLabel = bits[7];
        if (bits[3])
        {
            var r = ReadFloat(ref stream);
            var g = ReadFloat(ref stream);
            var b = ReadFloat(ref stream);
            toReturn.PlotColor = new Color(r, g, b);
        }
        if (bits[4])
        {
            var r = ReadFloat(ref stream);
            var g = ReadFloat(ref stream);
            var b = ReadFloat(ref stream);
            toReturn.MarkColor = new Color(r, g, b);
        }
        // Scale, mark spacing and limit each come as X, then Y, then Z, with Z present only when
        // the Z-axis flag is set.
        toReturn.XScale = ReadFloat(ref stream);
        toReturn.YScale = ReadFloat(ref stream);
        if(toReturn.HasZAxis) toReturn.ZScale = ReadFloat(ref stream);
        toReturn.XMarks = ReadFloat(ref stream);
        toReturn.YMarks = ReadFloat(ref stream);
        if(toReturn.HasZAxis) toReturn.ZMarks = ReadFloat(ref stream);
        toReturn.LimX = ReadFloat(ref stream);
        toReturn.LimY = ReadFloat(ref stream);
        if(toReturn.HasZAxis) toReturn.LimZ = ReadFloat(ref stream);
        if (hasXLabel)
        {
            var length = (byte)stream.ReadByte();
            toReturn.XLabel = new string(ReadCharArray(ref stream, length));
        }
        if (hasYLabel)
        {
            var length = (byte)stream.ReadByte();
            toReturn.YLabel = new string(ReadCharArray(ref stream, length));
        }
        // A Z label is read only together with the Z axis, which matches Serialize, since it never
        // sets bit 7 without it.
        if (toReturn.HasZAxis && hasZLabel)
        {
            var length = (byte)stream.ReadByte();
            toReturn.ZLabel = new string(ReadCharArray(ref stream, length));
        }

        
        // Every point takes at least its flag byte, so a count larger than the bytes left cannot
        // fit and is rejected before the array is allocated.
        var dataCount = ReadInt(ref stream);
        if (dataCount < 0 || dataCount > stream.Length - stream.Position)
        {
            throw new ArgumentException("Point count does not match the remaining stream!");
        }
        toReturn.Points = new DataPoint[dataCount];
        for (var i = 0; i < dataCount; i++)
        {
            // Per-point flags: bit 0 valid, 1 color, 2 description, 3 positive error bar, 4
            // negative error bar; an invalid point uses only this byte and leaves a default
            // DataPoint in the array.
            var pointBits = new BitArray(new [] { (byte)stream.ReadByte() });
            var pointIsValid = pointBits[0];
            var pointHasColor = pointBits[1];
            var pointHasDesc = pointBits[2];
            var pointHaspeb = pointBits[3];
            var pointHasneb = pointBits[4];

            if (pointIsValid)
            {
                // Color and Desc get placeholder values that show whether the field is present;
                // they are replaced below when their data is read.
                toReturn.Points[i] = new DataPoint
                {
                    Valid = true,
                    hasColor = pointHasColor,
                    Color = pointHasColor ? Color.black : Color.clear,
                    Desc = pointHasDesc ? "" : null,
                };
                
                toReturn.Points[i].Point.x = ReadFloat(ref stream);
                toReturn.Points[i].Point.y = ReadFloat(ref stream);
                // Z is read only for plots with a Z axis, so a 2D point's position takes eight
                // bytes and its z stays zero.
                if (toReturn.HasZAxis) toReturn.Points[i].Point.z = ReadFloat(ref stream);

                if (pointHasColor)
                {
                    var r = ReadFloat(ref stream);
                    var g = ReadFloat(ref stream);
                    var b = ReadFloat(ref stream);
                    toReturn.Points[i].Color = new Color(r, g, b);
                }

                if (pointHasDesc)
                {
                    // The description's length byte is read inline as the count argument, just
                    // before its chars.
                    toReturn.Points[i].Desc = new string(ReadCharArray(ref stream, (byte) stream.ReadByte()));
                }

                if (pointHaspeb)
                {
                    toReturn.Points[i].PositiveErrorBar = ReadFloat(ref stream);
                }

                if (pointHasneb)
                {
                    toReturn.Points[i].NegativeErrorBar = ReadFloat(ref stream);
                }
            }
        }

        return toReturn;
    }

    /// <summary>
    /// Anything that is not a PlotData becomes the default value, which is invalid and yields the
    /// single byte 0.
    /// </summary>
    public static byte[] Serialize(object dataOut)
    {
        var data = dataOut is PlotData data1 ? data1 : default;

        // Byte 0 is the header; flag bits are ORed into it as each optional part is written, even
        // after later bytes have been appended.
        var toSend = new List<byte> { 0 };
        if (!data.IsValid)
        {
            Debug.Log("invalid data, sending only header");
            return toSend.ToArray();
        }
        toSend[0] |= 0b_0000_0001; //valid data byte
        if(data.HasZAxis) toSend[0] |= 0b_0000_0010;
        if(data.HasNegative) toSend[0] |= 0b_0000_0100;
        // Name must be non-null and at most 255 chars, or EncodeString throws.
        EncodeString(ref toSend, data.Name);
            
        if (data.HasPlotColor)
        {
            toSend[0] |= 0b_0000_1000;
            AddBytes(ref toSend, BitConverter.GetBytes(data.PlotColor.Value.r));
            AddBytes(ref toSend, BitConverter.GetBytes(data.PlotColor.Value.g));
            AddBytes(ref toSend, BitConverter.GetBytes(data.PlotColor.Value.b));
        }

        if (data.HasMarkColor)
        {
            toSend[0] |= 0b_0001_0000;
            AddBytes(ref toSend, BitConverter.GetBytes(data.MarkColor.Value.r));
            AddBytes(ref toSend, BitConverter.GetBytes(data.MarkColor.Value.g));
            AddBytes(ref toSend, BitConverter.GetBytes(data.MarkColor.Value.b));
        }

        AddBytes(ref toSend, BitConverter.GetBytes(data.XScale));
        AddBytes(ref toSend, BitConverter.GetBytes(data.YScale));
        if(data.HasZAxis) AddBytes(ref toSend, BitConverter.GetBytes(data.ZScale));

        AddBytes(ref toSend, BitConverter.GetBytes(data.XMarks));
        AddBytes(ref toSend, BitConverter.GetBytes(data.YMarks));
        if(data.HasZAxis) AddBytes(ref toSend, BitConverter.GetBytes(data.ZMarks));

        AddBytes(ref toSend, BitConverter.GetBytes(data.LimX));
        AddBytes(ref toSend, BitConverter.GetBytes(data.LimY));
        if(data.HasZAxis) AddBytes(ref toSend, BitConverter.GetBytes(data.LimZ));
        
        // Label flags are set here, after the numeric fields, but they live in byte 0, so
        // Deserialize knows about them before it reaches the labels.
        if (data.HasXLabel)
        {
            toSend[0] |= 0b_0010_0000;
            EncodeString(ref toSend, data.XLabel);
        }
        if (data.HasYLabel)
        {
            toSend[0] |= 0b_0100_0000;
            EncodeString(ref toSend, data.YLabel);
        }
        // Without a Z axis the Z label is dropped and bit 7 stays clear, even if ZLabel has text.
        if (data.HasZAxis && data.HasZLabel)
        {
            toSend[0] |= 0b_1000_0000;
            EncodeString(ref toSend, data.ZLabel);
        }

        // The count is a four-byte int, which Deserialize checks against the bytes that remain.
        AddBytes(ref toSend, BitConverter.GetBytes(data.Points.Length));
        foreach (var point in data.Points)
        {
            // Flags come from the derived Has* properties, so an empty description or an error bar
            // of zero is neither flagged nor written.
            var thisBits = (byte) 0;
                
            if(point.Valid)         thisBits |= 0b_0000_0001;
            if(point.HasColor)      thisBits |= 0b_0000_0010;
            if(point.HasDesc)       thisBits |= 0b_0000_0100;
            if(point.HasPeb)        thisBits |= 0b_0000_1000;
            if(point.HasNeb)        thisBits |= 0b_0001_0000;
            
            AddByte(ref toSend, thisBits);
        
            if (point.Valid)
            {
                AddBytes(ref toSend, BitConverter.GetBytes(point.Point.x));
                AddBytes(ref toSend, BitConverter.GetBytes(point.Point.y));
                if(data.HasZAxis) AddBytes(ref toSend, BitConverter.GetBytes(point.Point.z));

                if (point.HasColor)
                {
                    AddBytes(ref toSend, BitConverter.GetBytes(point.Color.r));
                    AddBytes(ref toSend, BitConverter.GetBytes(point.Color.g));
                    AddBytes(ref toSend, BitConverter.GetBytes(point.Color.b));
                }

                if (point.HasDesc)
                {
                    EncodeString(ref toSend, point.Desc);
                }

                if (point.HasPeb)
                {
                    AddBytes(ref toSend, BitConverter.GetBytes(point.PositiveErrorBar));
                }
                    
                if (point.HasNeb)
                {
                    AddBytes(ref toSend, BitConverter.GetBytes(point.NegativeErrorBar));
                }
            }
        }
        
        var bulk = toSend.ToArray();
        Debug.Log($"Sending {bulk.Length} bytes");

        return bulk;
    }

    private static void AddByte(ref List<byte> bytes, byte toAdd)
    {
        bytes.Add(toAdd);
    }

    private static void AddBytes(ref List<byte> bytes, IEnumerable<byte> toAdd)
    {
        bytes.AddRange(toAdd);
    }

    /// <summary>
    /// Writes a length byte, then each char as two bytes; a string longer than 255 chars throws
    /// because its length must fit in one byte, and a null string throws when its Length is read.
    /// </summary>
    private static void EncodeString(ref List<byte> bytes, string toEncode)
    {
        if (toEncode.Length > 255)
        {
            throw new ArgumentOutOfRangeException(nameof(toEncode), "Tried to encode string longer than 255!");
        }
        
        bytes.Add((byte)toEncode.Length);
            
        foreach (var c in toEncode)
        {
            bytes.AddRange(BitConverter.GetBytes(c));
        }
    }

    /// <summary>
    /// The struct copy duplicates every value field, then Points gets a new array so edits to the
    /// copy's points do not reach this plot; a null Points stays null.
    /// </summary>
    public PlotData DeepCopy()
    {
        var toReturn = this;

        if (Points != null)
        {
            toReturn.Points = new DataPoint[Points.Length];
            for (var i = 0; i < Points.Length; i++)
            {
                toReturn.Points[i] = Points[i];
            }
        }

        return toReturn;
    }
    
    /// <summary>
    /// One plotted point; description and error-bar presence are derived from the values, while
    /// color presence comes from the hasColor field.
    /// </summary>
    [Serializable]
    public struct DataPoint
    {
        public Vector3 Point;
        public bool hasColor;
        public Color Color;
        public string Desc;
        public bool Valid;
        private float _peb;
        private float _neb;
    
        public float PositiveErrorBar
        {
            // Both getter and setter take the absolute value, so setting -2 stores 2, and a bar of
            // 0 counts as absent for HasPeb.
            get => Mathf.Abs(_peb);
            set => _peb = Mathf.Abs(value);
        }
    
        public float NegativeErrorBar
        {
            get => Mathf.Abs(_neb);
            set => _neb = Mathf.Abs(value);
        }

        public bool HasColor => hasColor;
        /// <summary>
        /// Uses WebSocketSharp's IsNullOrEmpty extension, so a null or empty description counts as
        /// absent.
        /// </summary>
        public bool HasDesc => !WebSocketSharp.Ext.IsNullOrEmpty(Desc);
        public bool HasPeb => PositiveErrorBar > 0f;
        public bool HasNeb => NegativeErrorBar > 0f;
    
        /// <summary>
        /// Single-point format: the same flag byte as inside a plot, but x, y and z are always
        /// read, because there is no plot header to say whether Z exists.
        /// </summary>
        public static DataPoint Deserialize(byte[] point)
        {
            var stream = new MemoryStream(point);
            var bits = new BitArray(new []{ (byte)stream.ReadByte() });

            var hasColor = bits[1];
            var hasDesc = bits[2];
        
            var toReturn = new DataPoint
            {
                Valid = bits[0],
                hasColor = hasColor,
                Color = hasColor ? Color.black : Color.clear,
                Desc = hasDesc ? "" : null
            };
            // Valid follows bit 0; an invalid point is just its flag byte.
            if (!bits[0]) return toReturn;

            toReturn.Point.x = ReadFloat(ref stream);
            toReturn.Point.y = ReadFloat(ref stream);
            toReturn.Point.z = ReadFloat(ref stream);


            if (bits[1])
            {
                var r = ReadFloat(ref stream);
                var g = ReadFloat(ref stream);
                var b = ReadFloat(ref stream);
                toReturn.Color = new Color(r, g, b);
            }
            if (bits[2])
            {
                toReturn.Desc = new string(ReadCharArray(ref stream, (byte) stream.ReadByte()));
            }
            if (bits[3])
            {
                toReturn.PositiveErrorBar = ReadFloat(ref stream);
            }
            if (bits[4])
            {
                toReturn.NegativeErrorBar = ReadFloat(ref stream);
            }
        
            return toReturn;
        }
    
        /// <summary>
        /// Mirror of DataPoint.Deserialize: the flag byte, then for a valid point x, y and z as
        /// floats followed by the optional color, description and error bars in that order.
        /// </summary>
        public byte[] Serialize()
        {
            var toSend = new List<byte>();
        
            var thisBits = (byte) 0;
        
            if(Valid)                   thisBits |= 0b_0000_0001;
            if(HasColor)      thisBits |= 0b_0000_0010;
            if(HasDesc)       thisBits |= 0b_0000_0100;
            if(HasPeb)        thisBits |= 0b_0000_1000;
            if(HasNeb)        thisBits |= 0b_0001_0000;
        
            AddByte(ref toSend, thisBits);

            if (!Valid) return toSend.ToArray();
        
            AddBytes(ref toSend, BitConverter.GetBytes(Point.x));
            AddBytes(ref toSend, BitConverter.GetBytes(Point.y));
            AddBytes(ref toSend, BitConverter.GetBytes(Point.z));

            if (HasColor)
            {
                AddBytes(ref toSend, BitConverter.GetBytes(Color.r));
                AddBytes(ref toSend, BitConverter.GetBytes(Color.g));
                AddBytes(ref toSend, BitConverter.GetBytes(Color.b));
            }

            if (HasDesc)
            {
                EncodeString(ref toSend, Desc);
            }

            if (HasPeb)
            {
                AddBytes(ref toSend, BitConverter.GetBytes(PositiveErrorBar));
            }
                
            if (HasNeb)
            {
                AddBytes(ref toSend, BitConverter.GetBytes(NegativeErrorBar));
            }
        
            return toSend.ToArray();
        }
    }

    public bool HasXLabel => !WebSocketSharp.Ext.IsNullOrEmpty(XLabel);
    public bool HasYLabel => !WebSocketSharp.Ext.IsNullOrEmpty(YLabel);
    public bool HasZLabel => !WebSocketSharp.Ext.IsNullOrEmpty(ZLabel);
    public bool HasPlotColor => PlotColor != null;
    public bool HasMarkColor => MarkColor != null;
}
