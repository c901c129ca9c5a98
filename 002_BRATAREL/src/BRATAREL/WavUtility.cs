using System;
using System.IO;
using UnityEngine;

namespace BRATAREL {
	public static class WavUtility
	{

		/// <summary>
		/// Builds a 16-bit PCM WAV file in memory: a 44-byte header followed by little-endian
		/// samples.
		/// </summary>
		public static byte[] FromAudioClip (AudioClip audioClip)
		{
			float[] floatData = new float[audioClip.samples * audioClip.channels];
			audioClip.GetData (floatData, 0);
			short[] intData = new short[floatData.Length];
			byte[] bytes = new byte[floatData.Length * 2];

			int rescaleFactor = 32767; //to convert float to Int16

			for(int i = 0; i < floatData.Length; i++) {
				// Samples are scaled by 32767 and truncated toward zero; for example 0.5 becomes
				// 16383. Values outside -1..1 overflow the short cast.
				intData [i] = (short)(floatData [i] * rescaleFactor);
				byte[] byteArr = new byte[2];
				byteArr = BitConverter.GetBytes (intData [i]);
				byteArr.CopyTo (bytes, i * 2);
			}

			// Create a BinaryWriter to write data into a memory stream
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
			        // Write the WAV header
			        writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF")); // "RIFF" chunk descriptor
			        // RIFF size is the file length minus 8: the 36 header bytes after this field
			        // plus the data. Example: 1000 samples give 2000 data bytes and a RIFF size of
			        // 2036.
			        writer.Write(36 + bytes.Length); // Chunk size (36 + Subchunk2 Size)
			        writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVE")); // "WAVE" format
					writer.Write(System.Text.Encoding.ASCII.GetBytes("fmt ")); // "fmt " Subchunk1 ID
					writer.Write(16); // Subchunk1 size (16 for PCM)
					writer.Write((short)1); // Audio format (1 for PCM)
					writer.Write((short)audioClip.channels); // Number of channels
					writer.Write(audioClip.frequency); // Sample rate
					// Byte rate for mono 16 kHz: 16000 * 1 * 2 = 32000.
					writer.Write(audioClip.frequency * audioClip.channels * 2); // Byte rate (frequency * channels * bytes per sample)
					writer.Write((short)(audioClip.channels * 2)); // Block align (channels * bytes per sample)
					writer.Write((short)16); // Bits per sample (16 for PCM)
					writer.Write(System.Text.Encoding.ASCII.GetBytes("data")); // PCM data header
					writer.Write(bytes.Length); // Subchunk2 Size (audio data size)

			        // Write the PCM audio data
			        writer.Write(bytes);
				}

				// Read after the writer is disposed; MemoryStream.ToArray still works on a closed
				// stream.
				return stream.ToArray ();
			}
		}

	}
}
