// Part of the event server replacement: writes a boomerang session's JPEG frames as a
// Motion-JPEG AVI (RIFF, one video stream, an idx1 index).
using System.Text;
using SkiaSharp;

static class MotionJpeg
{
	public static void Write(List<string> frames, string path, int fps)
	{
		var jpegs = frames.Select(File.ReadAllBytes).ToList();
		int width = 0, height = 0;
		using (var first = SKBitmap.Decode(jpegs[0]))
		{
			width = first.Width;
			height = first.Height;
		}

		using var stream = File.Create(path);
		using var w = new BinaryWriter(stream);
		var riff = Begin(w, "RIFF", "AVI ");
		var hdrl = Begin(w, "LIST", "hdrl");
		Chunk(w, "avih", b =>
		{
			b.Write(1000000 / fps); b.Write(0); b.Write(0); b.Write(0x10); b.Write(jpegs.Count); b.Write(0); b.Write(1);
			b.Write(jpegs.Max(j => j.Length)); b.Write(width); b.Write(height); b.Write(new byte[16]);
		});
		var strl = Begin(w, "LIST", "strl");
		Chunk(w, "strh", b =>
		{
			b.Write(Encoding.ASCII.GetBytes("vidsMJPG")); b.Write(0); b.Write((short)0); b.Write((short)0); b.Write(0);
			b.Write(1); b.Write(fps); b.Write(0); b.Write(jpegs.Count); b.Write(jpegs.Max(j => j.Length)); b.Write(-1); b.Write(0);
			b.Write((short)0); b.Write((short)0); b.Write((short)width); b.Write((short)height);
		});
		Chunk(w, "strf", b =>
		{
			b.Write(40); b.Write(width); b.Write(height); b.Write((short)1); b.Write((short)24);
			b.Write(Encoding.ASCII.GetBytes("MJPG")); b.Write(width * height * 3); b.Write(0); b.Write(0); b.Write(0); b.Write(0);
		});
		End(w, strl);
		End(w, hdrl);
		var movi = Begin(w, "LIST", "movi");
		var offsets = new List<(int offset, int size)>();
		foreach (var jpeg in jpegs)
		{
			offsets.Add(((int)(stream.Position - movi), jpeg.Length));
			Chunk(w, "00dc", b => b.Write(jpeg));
		}
		End(w, movi);
		Chunk(w, "idx1", b =>
		{
			foreach (var (offset, size) in offsets)
			{
				b.Write(Encoding.ASCII.GetBytes("00dc")); b.Write(0x10); b.Write(offset); b.Write(size);
			}
		});
		End(w, riff);
	}

	/// <summary>Starts a RIFF or LIST and returns where its type begins (the movi offsets count from there).</summary>
	static long Begin(BinaryWriter w, string id, string type)
	{
		w.Write(Encoding.ASCII.GetBytes(id));
		w.Write(0);
		var start = w.BaseStream.Position;
		w.Write(Encoding.ASCII.GetBytes(type));
		return start;
	}

	static void End(BinaryWriter w, long start)
	{
		var end = w.BaseStream.Position;
		w.BaseStream.Position = start - 4;
		w.Write((int)(end - start));
		w.BaseStream.Position = end;
	}

	static void Chunk(BinaryWriter w, string id, Action<BinaryWriter> body)
	{
		var start = Begin(w, id, "") ;
		body(w);
		End(w, start);
		if (w.BaseStream.Position % 2 == 1)
			w.Write((byte)0);
	}
}
