using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace Obrevex.Extensions
{
/// <summary>
/// General extensions and helper methods.
/// </summary>
public static class ObrevexExtensions
{
    public static T[] ReadArray<T>(this BinaryReader reader, int count)
    {
        // ReadBytes returns fewer bytes at the end of the stream. Only those are copied, and the
        // remaining elements keep their default value. The element size is the marshalled size of
        // T.
        byte[] buffer = reader.ReadBytes(count * Marshal.SizeOf(typeof(T)));
        T[] ret = new T[count];

        // The array is pinned so the garbage collector cannot move it while Marshal.Copy writes
        // through its raw address.
        var gch = GCHandle.Alloc(ret, GCHandleType.Pinned);
        try
        {
            Marshal.Copy(buffer, 0, gch.AddrOfPinnedObject(), buffer.Length);
        }
        finally
        {
            gch.Free();
        }

        return ret;
    }

    /// <summary>
    /// Returns the binary representation of int i, reversed if big endian is requested.
    /// </summary>
    /// <param name="i">The integer to convert to a byte array.</param>
    /// <param name="bigEndian">Determines the byte order.</param>
    /// <returns>The binary representation of i, depending on byte order.</returns>
    public static byte[] ToByteArray(this int i, bool bigEndian = false)
    {
        // BitConverter uses the machine's byte order, so bigEndian = false means native order.
        // Reversing gives big-endian only on a little-endian machine.
        if (!bigEndian)
            return BitConverter.GetBytes(i);
        else
        {
            byte[] buffer = BitConverter.GetBytes(i);
            Array.Reverse(buffer);
            return buffer;
        }
    }

    /// <summary>
    /// Returns the binary representation of short s, reversed if big endian is requested.
    /// </summary>
    /// <param name="s">The short to convert to a byte array.</param>
    /// <param name="bigEndian">Determines the byte order.</param>
    /// <returns>The binary representation of s, depending on byte order.</returns>
    public static byte[] ToByteArray(this short s, bool bigEndian = false)
    {
        if (!bigEndian)
            return BitConverter.GetBytes(s);
        else
        {
            byte[] buffer = BitConverter.GetBytes(s);
            Array.Reverse(buffer);
            return buffer;
        }
    }

    /// <summary>
    /// Gets the unsigned short at byte[] at index, switching the byte order if necessary.
    /// </summary>
    /// <param name="b">Byte array to get from.</param>
    /// <param name="index">Index of bytes.</param>
    /// <param name="bigEndian">Byte order</param>
    public static ushort ToUShort(this byte[] b, int index, bool bigEndian = false)
    {
        if (!bigEndian)
            return BitConverter.ToUInt16(b, index);
        else
        {
            // The two bytes are copied before being reversed so that the caller's array is left
            // unchanged.
            byte[] buffer = b.SubArray(index, 2);
            Array.Reverse(buffer);
            return BitConverter.ToUInt16(buffer, 0);
        }
    }

    /// <summary>
    /// Gets the unsigned int at byte[] at index, switching the byte order if necessary.
    /// </summary>
    /// <param name="b">Byte array to get from.</param>
    /// <param name="index">Index of bytes.</param>
    /// <param name="bigEndian">Byte order</param>
    public static uint ToUInt(this byte[] b, int index, bool bigEndian = false)
    {
        if (!bigEndian)
            return BitConverter.ToUInt32(b, index);
        else
        {
            // The four bytes are copied before being reversed, so the caller's array is not
            // modified.
            byte[] buffer = b.SubArray(index, 4);
            Array.Reverse(buffer);
            return BitConverter.ToUInt32(buffer, 0);
        }
    }

    /// <summary>
    /// Copies a section of an array into a new array.
    /// </summary>
    /// <param name="data">Original array.</param>
    /// <param name="index">Index of original array to start copying from.</param>
    /// <param name="length">Number of elements to copy.</param>
    /// <returns>Returns a section of the array in the size of length.</returns>
    public static T[] SubArray<T>(this T[] data, int index, int length)
    {
        T[] result = new T[length];
        Array.Copy(data, index, result, 0, length);
        return result;
    }

    /// <summary>
    /// Calculates a checksum of the buffer by summing all bytes of data and 
    /// discarding all but the lowest 16 bits.
    /// </summary>
    /// <param name="buffer">The array of bytes to checksum.</param>
    public static short Checksum(this byte[] buffer)
    {
        long total = 0;
        foreach (byte b in buffer)
            total += b;
        // The sum is reduced to its low 16 bits and reinterpreted as signed. For example, 300
        // bytes of 0xFF sum to 76500, and 76500 % 65536 = 10964. A sum whose low 16 bits are
        // 0xFFFF returns -1.
        return (short)(total % (UInt16.MaxValue + 1));
    }

    public static byte[] GetBytes(this short s)
    {
        return BitConverter.GetBytes(s);
    }

    /// <summary>
    /// Converts a string into a byte array.
    /// </summary>
    /// <param name="s">String to convert.</param>
    /// <param name="arrayLen">Length of the byte array.</param>
    /// <param name="padChar">Character to pad string with if it is shorter than length of byte array.</param>
    /// <returns>A byte array of the string.</returns>
    public static byte[] ToByteArray(this string s, int arrayLen = -1, char padChar = '\0')
    {
        // With the default of -1, the array is exactly as long as the string. A shorter arrayLen
        // truncates the string, and a longer one pads it with padChar. For example, "AB" with
        // length 4 gives 41 42 00 00. Characters outside ASCII are encoded as '?'.
        if (arrayLen == -1) arrayLen = s.Length;
        byte[] ret = new byte[arrayLen];
        Encoding.ASCII.GetBytes(s.PadRight(arrayLen, padChar), 0, arrayLen, ret, 0);
        return ret;
    }

    /// <summary>
    /// Converts a hexadecimal string representation of a number into an array of bytes,
    /// two digits per byte.
    /// </summary>
    /// <param name="s">String to convert.</param>
    /// <returns>Byte array of the packed string.</returns>
    public static byte[] ToPackedByteArray(this string s)
    {
        int digits = s.Length;
        byte[] ret = new byte[digits / 2];
        // The string is read two hex digits at a time, so "0A1F" gives { 0x0A, 0x1F }. With an odd
        // length, Substring throws on the final single digit.
        for (int c = 0; c < digits; c += 2)
            ret[c / 2] = Convert.ToByte(s.Substring(c, 2), 16);
        return ret;
    }

    /// <summary>
    /// Converts a byte array into a hexadecimal string representation, two digits per byte.
    /// </summary>
    /// <param name="array">Array to convert.</param>
    /// <returns>The array converted into a string.</returns>
    public static string AsString(this byte[] array)
    {
        StringBuilder sb = new StringBuilder();
        foreach (byte b in array)
            sb.Append(b.ToString("X2"));
        return sb.ToString();
    }

    /// <summary>
    /// Decodes a byte array as an ASCII string.
    /// </summary>
    /// <param name="b">Array to convert.</param>
    /// <returns>The byte array converted into a string.</returns>
    public static string ToAsciiString(this byte[] b)
    {
        return Encoding.ASCII.GetString(b);
    }

    /// <summary>
    /// Decodes a byte array as a UTF-8 string.
    /// </summary>
    /// <param name="b">Array to convert.</param>
    /// <returns>The byte array converted into a string.</returns>
    public static string ToUtf8String(this byte[] b)
    {
        return Encoding.UTF8.GetString(b);
    }

    public static void FloodFill(this Bitmap b, Pen pen, int x, int y)
    {
        var color = b.GetPixel(x, y);
        var pixel = color.ToArgb();
        // This is a boundary fill: it spreads to every 4-connected pixel whose colour differs from
        // the pen colour, so it stops only at pixels already in the pen colour or at the image
        // edge. If the start pixel is already that colour, nothing is drawn.
        bool match = !pixel.Equals(pen.Color.ToArgb());
        if (!match) return;

        var stack = new Stack<Point>();
        stack.Push(new Point(x, y));
        while (stack.Count > 0)
        {
            var p = stack.Pop();
            // Neighbours are pushed without a bounds check, so each popped point is checked here
            // before GetPixel, which would throw outside the bitmap.
            match = p.X >= 0 && p.Y >= 0 && p.X < b.Width && p.Y < b.Height;
            if (!match) continue;
            color = b.GetPixel(p.X, p.Y);
            pixel = color.ToArgb();
            // A painted pixel now matches the pen colour, so it is skipped when reached again, and
            // the loop ends.
            match = !pixel.Equals(pen.Color.ToArgb());
            if (!match) continue;

            b.SetPixel(p.X, p.Y, pen.Color);
            stack.Push(new Point(p.X + 1, p.Y));
            stack.Push(new Point(p.X - 1, p.Y));
            stack.Push(new Point(p.X, p.Y + 1));
            stack.Push(new Point(p.X, p.Y - 1));
        }
    }
    public static void DrawRect(this Graphics g, Pen p, int x1, int y1, int x2, int y2)
    {
        using (var path = new GraphicsPath())
        {
            path.StartFigure();
            path.AddLine(x1, y1, x2, y1);
            // A GraphicsPath joins each added line to the end of the previous one, so the right
            // edge comes from the join between (x2, y1) and (x2, y2).
            path.AddLine(x2, y2, x2, y2);
            path.AddLine(x2, y2, x1, y2);
            path.CloseFigure();
            g.DrawPath(p, path);
        }
    }

    public static void FillRect(this Graphics g, Brush b, int x1, int y1, int x2, int y2)
    {
        using (var path = new GraphicsPath())
        {
            path.StartFigure();
            path.AddLine(x1, y1, x2, y1);
            path.AddLine(x2, y2, x2, y2);
            path.AddLine(x2, y2, x1, y2);
            path.CloseFigure();
            g.FillPath(b, path);
        }
    }

    public static void DrawCircle(this Graphics g, Pen p, int x, int y, int r)
    {
        // The ellipse is given by its bounding box. For example, centre (10, 10) with r = 5 gives
        // a box at (5, 5) of size 10 x 10.
        g.DrawEllipse(p, x - r, y - r, r * 2, r * 2);
    }

    public static void FillCircle(this Graphics g, Brush b, int x, int y, int r)
    {
        g.FillEllipse(b, x - r, y - r, r * 2, r * 2);
    }
}
}
