using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace jp.or.telredor.ebidfw.common.utility
{
	/// <summary>
	/// [部 品 名] ZIP圧縮/解凍クラス
	/// 
	/// [概  要] ZIP圧縮/解凍を行うクラス
	/// </summary>
	public class Zipper
	{
		/// <summary>
		/// Either stream can be null, depending on whether the given stream can be written, read,
		/// or both.
		/// </summary>
		private ZipOutputStream output;
		private ZipInputStream input;
		private bool packed = false;
		private int bufferSize = 2 * 1024;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="fs">入出力ストリーム</param>
		public Zipper(Stream fs)
		{
			// A stream that can both read and write gets both a zip writer and a zip reader over
			// the same underlying stream.
			if(fs.CanWrite)
				this.output = new ZipOutputStream(fs);
			if(fs.CanRead)
				this.input = new ZipInputStream(fs);
		}
		
		/// <summary>
		/// ZIP圧縮を行うバッファサイズ設定
		/// </summary>
		/// <param name="size">バッファサイズ</param>
		public void SetBufferSize(int size)
		{
			this.bufferSize = size;
		}
		
		/// <summary>
		/// ZIP圧縮を行う
		/// </summary>
		/// <param name="entryName">エントリ名</param>
		/// <param name="data">データ</param>
		/// <returns>圧縮後のサイズ</returns>
		public long Packing(string entryName, byte[] data)
		{
			ZipEntry entry = new ZipEntry(entryName);
			// Marks the entry name as Unicode so that non-ASCII entry names keep their characters
			// in the archive.
			entry.IsUnicodeText = true;
			
			packed = true;
			output.PutNextEntry(entry);
			output.Write(data, 0, data.Length);
			output.CloseEntry();
			
			// The compressed size is known only after CloseEntry has finished the entry.
			return entry.CompressedSize;
		}
		
		/// <summary>
		/// ZIPステータス状態を返す
		/// </summary>
		/// <returns>ステータス（常に0）</returns>
		public int GetStatus()
		{
			return 0;
		}
		
		/// <summary>
		/// 解凍ファイルのデータストリームを返す
		/// </summary>
		/// <returns>解凍ファイルのデータストリーム</returns>
		public byte[] GetData()
		{
			// Returns only the first file entry and skips directory entries; later entries are
			// never read, and it returns null when the archive has no file entry.
			ZipEntry zipEntry = input.GetNextEntry();
			while(zipEntry != null) {
                if(zipEntry == null || zipEntry.IsDirectory) {
                    zipEntry = input.GetNextEntry();
                    continue;
                }
                // bufferSize only sets the starting capacity of the memory stream; the data is
                // read one byte at a time until the entry ends.
                MemoryStream ms = new MemoryStream(bufferSize);
                BinaryWriter bw = new BinaryWriter(ms);
                int chars = input.ReadByte();
                while(!chars.Equals(-1)) {
                    bw.Write((byte)chars);
                    chars = input.ReadByte();
                }
                input.CloseEntry();
                return ms.ToArray();
            }
			return null;
		}
		
		/// <summary>
		/// オープン中のストリームを閉じる
		/// </summary>
		public void Close()
		{
			// Closing the zip streams also closes the stream given to the constructor. A zip writer
			// that packed nothing beside a reader is not closed, so that reading an archive never
			// writes a trailer into it.
			if(output != null && (packed || input == null))
                output.Close();
			
			if(input != null)
                input.Close();
		}
		
		/// <summary>
		/// Writes the zip trailer without closing the underlying stream, so the caller can still
		/// read the finished archive from it.
		/// </summary>
		public void OutputFinish()
		{
			if(output != null)
                output.Finish(); //詰めの処理
		}
	}
}
