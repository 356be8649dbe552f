// Stand-in for Moments' Recorder: records frames from its (blank) camera and writes a real GIF of the asked size, over several frames, with progress callbacks.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Moments
{
	public enum RecorderState { Recording, Paused, PreProcessing }

	public sealed class Recorder : MonoBehaviour
	{
		const int FramesWrittenPerUpdate = 4;

		[SerializeField] int m_Width = 320;
		[SerializeField] int m_Height = 200;
		[SerializeField] bool m_AutoAspect = true;
		[SerializeField] int m_FramePerSecond = 15;
		[SerializeField] int m_Repeat = 0;       // -1: play once, 0: loop forever, n: loop n times
		[SerializeField] float m_BufferSize = 3f; // seconds kept

		public Action OnPreProcessingDone;
		public Action<int, float> OnFileSaveProgress;
		public Action<int, string> OnFileSaved;

		RecorderState m_State = RecorderState.Paused;
		readonly List<Color> m_Frames = new List<Color>();   // a blank camera renders one flat colour per frame
		float m_Time;
		static int s_lastWorkerId;

		// The save in progress: frames, palette, file, how far it got.
		Color[] m_saveFrames;
		List<Color> m_palette;
		string m_savePath;
		int m_saveId;
		int m_saveWidth, m_saveHeight;
		int m_saveWritten = -1;
		bool m_preProcessed;

		public RecorderState State { get { return m_State; } private set { m_State = value; } }

		public string SaveFolder { get { return Application.persistentDataPath; } }

		public int Width { get { return m_Width; } }
		public int Height { get { return m_AutoAspect ? AspectHeight() : m_Height; } }
		public int FrameCount { get { return m_Frames.Count; } }
		int MaxFrames { get { return Mathf.Max(1, Mathf.RoundToInt(m_BufferSize * m_FramePerSecond)); } }

		public void Setup(bool autoAspect, int width, int height, int fps, float bufferSize, int repeat, int quality)
		{
			if (State == RecorderState.PreProcessing)
			{
				Debug.LogWarning("Recorder.Setup: a save is being prepared");
				return;
			}
			m_Frames.Clear();
			m_Time = 0f;
			m_AutoAspect = autoAspect;
			m_Width = Mathf.Max(8, width);
			m_Height = Mathf.Max(8, height);
			m_FramePerSecond = Mathf.Clamp(fps, 1, 30);
			m_BufferSize = Mathf.Max(0.1f, bufferSize);
			m_Repeat = Mathf.Max(-1, repeat);
		}

		public void Record()
		{
			if (State == RecorderState.PreProcessing)
			{
				Debug.LogWarning("Recorder.Record: a save is being prepared");
				return;
			}
			State = RecorderState.Recording;
		}

		public void Pause()
		{
			if (State == RecorderState.PreProcessing)
			{
				Debug.LogWarning("Recorder.Pause: a save is being prepared");
				return;
			}
			State = RecorderState.Paused;
		}

		// Saves the recorded frames as a GIF named after the time
		public void Save()
		{
			if (State == RecorderState.PreProcessing)
			{
				Debug.LogWarning("Recorder.Save: a save is being prepared");
				return;
			}
			if (m_Frames.Count == 0)
			{
				Debug.LogWarning("Recorder.Save: no frames recorded");
				return;
			}
			State = RecorderState.PreProcessing;
			Directory.CreateDirectory(SaveFolder);
			m_savePath = Path.Combine(SaveFolder, "GifCapture-" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".gif");
			m_saveFrames = m_Frames.ToArray();
			m_saveWidth = m_Width;
			m_saveHeight = Height;
			m_saveId = ++s_lastWorkerId;
			m_saveWritten = -1;
			m_preProcessed = false;
		}

		int AspectHeight()
		{
			Camera cam = GetComponent<Camera>();
			float aspect = cam != null && cam.aspect > 0f ? cam.aspect : 16f / 9f;
			return Mathf.Max(8, Mathf.RoundToInt(m_Width / aspect));
		}

		// Records at the asked frame rate, keeping the last bufferSize seconds.
		void LateUpdate()
		{
			if (State != RecorderState.Recording) return;
			m_Time += Time.unscaledDeltaTime;
			float timePerFrame = 1f / m_FramePerSecond;
			while (m_Time >= timePerFrame)
			{
				m_Time -= timePerFrame;
				Camera cam = GetComponent<Camera>();
				m_Frames.Add(cam != null ? cam.backgroundColor : Color.black);
				while (m_Frames.Count > MaxFrames) m_Frames.RemoveAt(0);
			}
		}

		// Saving: first Update builds the palette (pre-processing), then a few frames are encoded per Update.
		void Update()
		{
			if (m_saveFrames == null) return;
			if (!m_preProcessed)
			{
				m_palette = new List<Color>();
				foreach (Color c in m_saveFrames)
				{
					if (m_palette.Count < 256 && NearestIndex(m_palette, c) < 0) m_palette.Add(c);
				}
				m_preProcessed = true;
				State = RecorderState.Paused;
				if (OnPreProcessingDone != null) OnPreProcessingDone();
				return;
			}
			using (FileStream file = new FileStream(m_savePath, m_saveWritten < 0 ? FileMode.Create : FileMode.Append))
			{
				if (m_saveWritten < 0)
				{
					GifWriter.WriteHeader(file, m_saveWidth, m_saveHeight, m_palette, m_Repeat);
					m_saveWritten = 0;
				}
				for (int n = 0; n < FramesWrittenPerUpdate && m_saveWritten < m_saveFrames.Length; n++)
				{
					int index = Mathf.Max(0, NearestIndex(m_palette, m_saveFrames[m_saveWritten]));
					GifWriter.WriteFrame(file, m_saveWidth, m_saveHeight, index, m_palette.Count, Mathf.RoundToInt(100f / m_FramePerSecond));
					m_saveWritten++;
					if (OnFileSaveProgress != null) OnFileSaveProgress(m_saveId, (float)m_saveWritten / m_saveFrames.Length);
				}
				if (m_saveWritten == m_saveFrames.Length) file.WriteByte(0x3B);
			}
			if (m_saveWritten == m_saveFrames.Length)
			{
				string path = m_savePath;
				int id = m_saveId;
				m_saveFrames = null;
				if (OnFileSaved != null) OnFileSaved(id, path);
			}
		}

		// Index of the palette colour equal to c (as 8-bit RGB), or the nearest when the palette is full; -1 when not present and not full.
		static int NearestIndex(List<Color> palette, Color c)
		{
			int best = -1, bestDist = int.MaxValue;
			byte[] rgb = GifWriter.Rgb(c);
			for (int i = 0; i < palette.Count; i++)
			{
				byte[] p = GifWriter.Rgb(palette[i]);
				int dr = p[0] - rgb[0], dg = p[1] - rgb[1], db = p[2] - rgb[2];
				int dist = dr * dr + dg * dg + db * db;
				if (dist < bestDist) { bestDist = dist; best = i; }
			}
			return (bestDist == 0 || palette.Count >= 256) ? best : -1;
		}
	}

	// GIF89a writing: header, logical screen, global colour table, NETSCAPE loop extension, frames with LZW image data.
	internal static class GifWriter
	{
		internal static byte[] Rgb(Color c)
		{
			return new byte[] { ToByte(c.r), ToByte(c.g), ToByte(c.b) };
		}

		static byte ToByte(float v)
		{
			return (byte)Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255);
		}

		// Colour table size is 2^(bits), bits 1..8.
		static int TableBits(int colours)
		{
			int bits = 1;
			while ((1 << bits) < colours) bits++;
			return bits;
		}

		static void Short(Stream s, int v)
		{
			s.WriteByte((byte)(v & 0xFF));
			s.WriteByte((byte)((v >> 8) & 0xFF));
		}

		internal static void WriteHeader(Stream s, int width, int height, List<Color> palette, int repeat)
		{
			foreach (char ch in "GIF89a") s.WriteByte((byte)ch);
			int bits = TableBits(palette.Count);
			Short(s, width);
			Short(s, height);
			s.WriteByte((byte)(0x80 | (7 << 4) | (bits - 1)));  // global colour table, 8-bit colour resolution, table size
			s.WriteByte(0);  // background colour index
			s.WriteByte(0);  // pixel aspect ratio
			for (int i = 0; i < (1 << bits); i++)
			{
				byte[] rgb = i < palette.Count ? Rgb(palette[i]) : new byte[3];
				s.Write(rgb, 0, 3);
			}
			if (repeat >= 0)
			{
				s.WriteByte(0x21); s.WriteByte(0xFF); s.WriteByte(11);
				foreach (char ch in "NETSCAPE2.0") s.WriteByte((byte)ch);
				s.WriteByte(3); s.WriteByte(1);
				Short(s, repeat);
				s.WriteByte(0);
			}
		}

		internal static void WriteFrame(Stream s, int width, int height, int colourIndex, int paletteCount, int delayHundredths)
		{
			// graphic control extension: no disposal, no transparency, delay
			s.WriteByte(0x21); s.WriteByte(0xF9); s.WriteByte(4);
			s.WriteByte(0);
			Short(s, delayHundredths);
			s.WriteByte(0);
			s.WriteByte(0);
			// image descriptor: whole screen, uses the global colour table
			s.WriteByte(0x2C);
			Short(s, 0); Short(s, 0);
			Short(s, width); Short(s, height);
			s.WriteByte(0);
			byte[] pixels = new byte[width * height];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = (byte)colourIndex;
			WriteLzw(s, pixels, Math.Max(2, TableBits(paletteCount)));
		}

		// Variable-code-size LZW as GIF wants it (codes packed LSB first, in sub-blocks of up to 255 bytes).
		internal static void WriteLzw(Stream s, byte[] pixels, int minCodeSize)
		{
			s.WriteByte((byte)minCodeSize);
			List<byte> bytes = new List<byte>();
			int bitBuffer = 0, bitCount = 0;
			int clear = 1 << minCodeSize, end = clear + 1;
			int codeSize = minCodeSize + 1, next = end + 1;
			Dictionary<int, int> table = new Dictionary<int, int>();

			Action<int> emit = code =>
			{
				bitBuffer |= code << bitCount;
				bitCount += codeSize;
				while (bitCount >= 8)
				{
					bytes.Add((byte)(bitBuffer & 0xFF));
					bitBuffer >>= 8;
					bitCount -= 8;
				}
			};

			emit(clear);
			if (pixels.Length > 0)
			{
				int prefix = pixels[0];
				for (int i = 1; i < pixels.Length; i++)
				{
					int k = pixels[i];
					int key = (prefix << 8) | k;
					int code;
					if (table.TryGetValue(key, out code))
					{
						prefix = code;
						continue;
					}
					emit(prefix);
					if (next < 4096)
					{
						table[key] = next++;
						if (next > (1 << codeSize) && codeSize < 12) codeSize++;
					}
					else
					{
						emit(clear);
						table.Clear();
						codeSize = minCodeSize + 1;
						next = end + 1;
					}
					prefix = k;
				}
				emit(prefix);
			}
			emit(end);
			if (bitCount > 0) bytes.Add((byte)(bitBuffer & 0xFF));

			for (int i = 0; i < bytes.Count; i += 255)
			{
				int n = Math.Min(255, bytes.Count - i);
				s.WriteByte((byte)n);
				for (int j = 0; j < n; j++) s.WriteByte(bytes[i + j]);
			}
			s.WriteByte(0);
		}
	}
}
