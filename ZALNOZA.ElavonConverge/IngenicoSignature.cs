using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace ZALNOZA.ElavonConverge
{
	/// <summary>
	/// Draws a signature captured by the pad in its "3-byte ASCII" format. Load parses the data
	/// into strokes; Draw saves them as black lines on a white image just large enough for them.
	/// </summary>
	public static class IngenicoSignature
	{
		private const byte PenUp = 0x70;

		private static List<List<Point>> _strokes = new List<List<Point>>();

		public static void Load(byte[] data, int length, bool crop)
		{
			var strokes = new List<List<Point>>();
			var stroke = new List<Point>();
			int x = 0, y = 0;
			int i = 0;
			while (i < length)
			{
				int b0 = data[i];
				if (b0 == PenUp)
				{
					// The stroke ends; relative moves after it start again from 0,0.
					if (stroke.Count > 0) { strokes.Add(stroke); }
					stroke = new List<Point>();
					x = 0;
					y = 0;
					i++;
				}
				else if (b0 >= 0x60 && b0 <= 0x6F && i + 3 < length)
				{
					int b1 = data[i + 1], b2 = data[i + 2], b3 = data[i + 3];
					x = ((b0 - 0x60) & 0x0C) << 7 | (b1 - 0x20) << 3 | ((b3 - 0x20) & 0x38) >> 3;
					y = ((b0 - 0x60) & 0x03) << 9 | (b2 - 0x20) << 3 | ((b3 - 0x20) & 0x07);
					stroke.Add(new Point(x, y));
					i += 4;
				}
				else if (i + 2 < length)
				{
					int d1 = data[i + 1], d2 = data[i + 2];
					x += Signed9((b0 - 0x20) << 3 | ((d2 - 0x20) & 0x38) >> 3);
					y += Signed9((d1 - 0x20) << 3 | ((d2 - 0x20) & 0x07));
					stroke.Add(new Point(x, y));
					i += 3;
				}
				else
				{
					break;
				}
			}
			if (stroke.Count > 0) { strokes.Add(stroke); }

			var all = strokes.SelectMany(s => s).ToList();
			if (all.Count > 0)
			{
				int minX = all.Min(p => p.X), minY = all.Min(p => p.Y), maxY = all.Max(p => p.Y);
				// The pad's Y grows upward: flip it within the signature's bounds.
				int shiftX = crop ? minX : 0, shiftY = crop ? minY : 0;
				strokes = strokes.Select(s => s.Select(p => new Point(p.X - shiftX, maxY + minY - p.Y - shiftY)).ToList()).ToList();
			}
			_strokes = strokes;
		}

		public static void Draw(string path, ImageFormat format)
		{
			var all = _strokes.SelectMany(s => s).ToList();
			int width = all.Count > 0 ? all.Max(p => p.X) + 1 : 1;
			int height = all.Count > 0 ? all.Max(p => p.Y) + 1 : 1;
			using (var bitmap = new Bitmap(width, height))
			{
				using (var graphics = Graphics.FromImage(bitmap))
				using (var pen = new Pen(Color.Black, 1))
				{
					graphics.Clear(Color.White);
					foreach (var stroke in _strokes.Where(s => s.Count > 1))
					{
						graphics.DrawLines(pen, stroke.ToArray());
					}
				}
				bitmap.Save(path, format);
			}
		}

		private static int Signed9(int value)
		{
			return value >= 0x100 ? value - 0x200 : value;
		}
	}
}
