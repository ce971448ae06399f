// Stand-in for the Unity engine's Texture2D: an image of a size with no pixels kept; EncodeToPNG gives a valid blank PNG of that size, LoadImage reads the size of a PNG.
// ReadPixels outside the frame's drawing (before a WaitForEndOfFrame) reads no frame: the error Unity gives is logged in Engine.exceptions.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public class Texture2D : Texture {
		public TextureFormat format = TextureFormat.RGBA32;

		public Texture2D(int _width, int _height) : this(_width, _height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// _mipmap is ignored in this stub, whereas Unity allocates a mipmap chain when it is true.
		/// </summary>
		public Texture2D(int _width, int _height, TextureFormat _format, bool _mipmap) {
			width = _width;
			height = _height;
			format = _format;
		}

		/// <summary>
		/// Even inside the drawing frame the rectangle, destination and mipmap flag are ignored and
		/// nothing is copied, whereas Unity copies that screen area into the texture at (_destX,
		/// _destY).
		/// </summary>
		public void ReadPixels(Rect _source, int _destX, int _destY, bool _recalculateMipMaps) {
			if (!Engine.drawingFrame) {
				Debug.LogException(new InvalidOperationException("ReadPixels was called to read pixels from system frame buffer, while not inside drawing frame."));
			}
		}

		/// <summary>
		/// Only the PNG signature letters and the IHDR width and height at bytes 16 to 23 are read.
		/// Unity also decodes JPG and replaces the pixels. Here a JPG gives false, and format is
		/// never changed.
		/// </summary>
		public bool LoadImage(byte[] _data) {
			if (_data == null || _data.Length < 24 || _data[1] != 'P' || _data[2] != 'N' || _data[3] != 'G') {
				return false;
			}
			width = (_data[16] << 24) | (_data[17] << 16) | (_data[18] << 8) | _data[19];
			height = (_data[20] << 24) | (_data[21] << 16) | (_data[22] << 8) | _data[23];
			return true;
		}

		public byte[] EncodeToPNG() {
			int channels = format == TextureFormat.RGB24 ? 3 : 4;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			Put(header, 0, width);
			Put(header, 4, height);
			header[8] = 8;
			header[9] = (byte)(channels == 3 ? 2 : 6);
			Chunk(png, "IHDR", header);
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) {
				byte[] row = new byte[1 + width * channels];
				for (int y = 0; y < height; y++) {
					z.Write(row, 0, row.Length);
				}
			}
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Put(byte[] _buffer, int _at, int _value) {
			_buffer[_at] = (byte)(_value >> 24);
			_buffer[_at + 1] = (byte)(_value >> 16);
			_buffer[_at + 2] = (byte)(_value >> 8);
			_buffer[_at + 3] = (byte)_value;
		}

		static void Chunk(Stream _png, string _type, byte[] _data) {
			byte[] head = new byte[8];
			Put(head, 0, _data.Length);
			for (int i = 0; i < 4; i++) {
				head[4 + i] = (byte)_type[i];
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8 + _data.Length; i++) {
				crc ^= i < 8 ? head[i] : _data[i - 8];
				for (int k = 0; k < 8; k++) {
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			crc ^= 0xFFFFFFFFu;
			byte[] tail = new byte[4];
			Put(tail, 0, (int)crc);
			_png.Write(head, 0, 8);
			_png.Write(_data, 0, _data.Length);
			_png.Write(tail, 0, 4);
		}
	}
}
