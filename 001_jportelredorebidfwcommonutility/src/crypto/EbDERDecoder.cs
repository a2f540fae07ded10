/*
 * Reads DER-encoded ASN.1 data from a private copy of a byte array, using one forward cursor,
 * currentPosition. Each IsX method peeks at the tag byte under the cursor. Each GetX checks that
 * tag, calls GetLength to step past the tag and length bytes, then calls ReadBytes to take the
 * content, which leaves the cursor on the next element. The sequence methods return their children
 * as whole tag-length-value byte arrays, which can be handed to new decoders. Failures surface
 * mostly as IOException, whose CreateMessage text holds the cursor position, the current byte and
 * a hex dump of the buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Numerics;
namespace jp.or.telredor.ebidfw.common.utility.crypto
{

	[Serializable()]
	public class EbDERDecoder	
	{
		#region -* Constant Data *-
		public static readonly int TagBoolean = 0x01;
		
		public static readonly int TagInteger = 0x02;
		
		public static readonly int TagBitString = 0x03;
		
		public static readonly int TagOctetString = 0x04;
		
		public static readonly int TagNull = 0x05;
		
		public static readonly int TagObjectIdentifier = 0x06;
		
		public static readonly int TagUtf8String = 0x0C;
		
		public static readonly int TagPrintableString = 0x13;

		public static readonly int TagSequence = 0x30;
		
		public static readonly int TagSet = 0x31;
		#endregion

		#region -* Data Members *-
		/// <summary>
		/// The bytes being decoded. After the parameterless constructor this is null, so Peek fails
		/// and ReadBytes sees zero bytes remaining.
		/// </summary>
		internal byte[] derBytes;
		/// <summary>
		/// Index of the next unread byte. Every Get method moves it past the element it reads, and
		/// only Reset and PeekLength move it back.
		/// </summary>
		internal int currentPosition;
		#endregion

		#region -* Methods *-
		public EbDERDecoder()
		{

		}

		public EbDERDecoder(byte[] argDerBytes)
		{
			// The array is cloned so later changes to the caller's array do not affect decoding. A
			// null argument throws here.
			derBytes = (byte[]) argDerBytes.Clone();
		}

		public Boolean IsBoolean()
		{
			return(this.Peek() == TagBoolean);
		}

		public Boolean GetBoolean()
		{
			try 
			{
				if(!this.IsBoolean())
				{
					throw new IOException(this.CreateMessage("BOOLEAN", null));
				}
				
				int tLength = GetLength();
				
				Byte[] tBytes = ReadBytes(tLength);
				// Only the first content byte is tested: zero gives false and any other value
				// gives true. Empty content makes this index fail, and that failure is rethrown as
				// IOException below.
				if (tBytes[0] == 0x00) 
				{
					return (false);
				}
				else
				{
					return (true);
				}
			}
			catch(IOException)
			{
				// An IOException raised above already carries a diagnostic message, so it passes
				// through unchanged. Anything else, such as an index error, is wrapped into an
				// IOException on the next catch; the other getters follow the same pattern.
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}
		}

		public Boolean IsInteger()
		{
			return(this.Peek() == TagInteger);
		}

		public BigInteger GetInteger()
		{
			try
			{
				if(!this.IsInteger())
				{
					throw new IOException(this.CreateMessage("INTEGER", null));
				}	
				
				int tLength = GetLength();				

				Byte[] bytes = ReadBytes(tLength);
				// DER integers are big-endian two's complement, while System.Numerics.BigInteger
				// reads little-endian bytes, so the array is reversed. Content 00 80 becomes 80 00
				// and gives 128, while content 80 alone gives -128.
				Array.Reverse(bytes);

				return (new BigInteger(bytes));
			}
			catch(IOException)
			{
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}
		}

		public Boolean IsBitString()
		{
			return(this.Peek() == TagBitString);
		}

		public Byte[] GetBitString()
		{
			try
			{
				if(!this.IsBitString())
				{
					throw new IOException(this.CreateMessage("BIT STRING", null));
				}	
				
				int tLength = GetLength();

				// The content must have at least one byte. With zero length, the buffer size below
				// becomes -1, and that failure is rethrown as IOException.
				Byte[] tBytes = ReadBytes(tLength);
				// The first BIT STRING byte counts the unused bits of the last byte; it is not part
				// of the bits and is dropped.
				Byte[] tBuffer = new Byte[tBytes.Length - 1];
				Array.Copy(tBytes, 1, tBuffer, 0, tBuffer.Length);
				return tBuffer;
			}
			catch(IOException)
			{
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}
		}

		public Boolean IsOctetString()
		{
			return(this.Peek() == TagOctetString);
		}
		
		public Byte[]  GetOctetString()
		{
			try
			{
				if(!this.IsOctetString())
				{
					throw new IOException(this.CreateMessage("OCTET STRING", null));
				}	
				
				int tLength = GetLength();
				return (ReadBytes(tLength));
			}
			catch(Exception)
			{
				// Unlike most getters here, this one rethrows every exception as is, with no
				// IOException wrapping.
				throw;
			}		
		}

		public Boolean IsNull()
		{
			return(this.Peek() == TagNull);
		}
		
		public int GetNull()
		{
			try
			{
				if(!this.IsNull())
				{
					throw new IOException(this.CreateMessage("NULL", null));
				}	
				
				int tLength = GetLength();
				// An empty NULL gives 0. Any content bytes are read as a big-endian integer, as in
				// GetInteger, and a value outside the int range fails the cast and ends as
				// IOException.
				if (tLength == 0)
				{
					return (0);
				}
				else
				{
					byte[] bytes = ReadBytes(tLength);
					Array.Reverse(bytes);

					return (int) (new BigInteger(bytes));
				}
			}
			catch(IOException)
			{
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}
		}

		public Boolean IsObjectIdentifier()
		{
			return(this.Peek() == TagObjectIdentifier);
		}
		
		public String GetObjectIdentifier()
		{
			try
			{
				if(!this.IsObjectIdentifier())
				{
					throw new IOException(this.CreateMessage("OBJECT IDENTIFIER", null));
				}	
				
				int tLength = GetLength();				

				Byte[] tBytes = ReadBytes(tLength);

				StringBuilder tOIDString = new StringBuilder();
	
				// The first content byte packs the first two arcs as first*40+second, so 0x2A
				// gives 1.2.
				tOIDString.Append(tBytes[0] / 40);
				tOIDString.Append(".").Append(tBytes[0] % 40);				

				// tStart marks the first byte of a multi-byte arc. Bytes with the high bit set
				// continue the arc, and the first byte without it closes the arc.
				int tStart = - 1;
				for (int i = 1; i < tBytes.Length; i++) 
				{
					if ((tBytes[i] & 0x80) == 0x80)
					{
						if (tStart == -1) 
						{
							tStart = i;
						}
					}
					else
					{
						if (tStart != -1) 
						{
							// tCount covers the continuation bytes plus the closing byte, and each
							// contributes its low seven bits times a power of 128. So 86 48 gives
							// 6*128+72 = 840, and 2A 86 48 reads as 1.2.840.
							int tCount = i - tStart + 1;
							int tWork = 0;
							for (int j = 0; j < tCount; j++) 
							{
								BigInteger u = BigInteger.Pow(new BigInteger(128), tCount - 1 - j);

								int r = tBytes[tStart++] & 0x7f;
								tWork += (int) u * r;
							}
							tOIDString.Append(".").Append(tWork);

							tStart = - 1;
						}
						else
						{
							// A byte below 0x80 with no open arc is a whole arc by itself.
							tOIDString.Append(".").Append(tBytes[i]);
						}
					}
				}

				return (tOIDString.ToString());
			}
			catch(IOException)
			{
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}		
		}

		public Boolean IsPrintableString()
		{
			return(this.Peek() == TagPrintableString);
		}
		
		public String GetPrintableString()
		{
			try
			{
				if(!this.IsPrintableString())
				{
					throw new IOException(this.CreateMessage("PrintableString", null));
				}	
				
				int tLength = GetLength();				

				Byte[] tBytes = ReadBytes(tLength);
				// PrintableString content is decoded with UTF-8, the same as UTF8String.
				return (System.Text.Encoding.UTF8.GetString(tBytes));
			}
			catch(IOException)
			{
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}
		}

		public Boolean IsUTF8String()
		{
			return(this.Peek() == TagUtf8String);
		}
		
		public String GetUTF8String()
		{
			try
			{
				if(!this.IsUTF8String())
				{
					throw new IOException(this.CreateMessage("UTF8tring", null));
				}	
				
				int tLength = GetLength();
				Byte[] tBytes = ReadBytes(tLength);
				return (System.Text.Encoding.UTF8.GetString(tBytes));
			}
			catch(IOException)
			{
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}		
		}

		public string GetString()
		{
			try
			{
				// Either string tag is accepted, and both are decoded as UTF-8.
				if((!this.IsPrintableString()) && (!this.IsUTF8String()))
				{
					throw new IOException(this.CreateMessage("PrintableOrUTF8tring", null));
				}	
				
				int tLength = GetLength();
				Byte[] tBytes = ReadBytes(tLength);
				return (System.Text.Encoding.UTF8.GetString(tBytes));
			}
			catch(IOException)
			{
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}		
		}


		public Boolean IsSequence()
		{
			return(this.Peek() == TagSequence);
		}
		
		public List<Byte[]> GetSequenceArray()
		{
			try
			{
				List<Byte[]> tList = new List<Byte[]> ();

				if(!this.IsSequence())
				{
					throw new IOException(this.CreateMessage("SEQUENCE", null));
				}	
				
				// tEnd is the position after the content: the content length plus the position
				// that follows the tag and length bytes.
				int tEnd = this.GetLength() + this.GetCurrentPosition();

				// Each child is read whole, including its own tag and length bytes. A child that
				// is not a SEQUENCE stops the loop with IOException.
				while (this.GetCurrentPosition() < tEnd)
				{ 
					if(this.IsSequence())
					{
						// PeekLength gives the child's full size, header included, without moving
						// the cursor, so ReadBytes takes the complete element.
						int tPeekLength = PeekLength();
						tList.Add(ReadBytes(tPeekLength));
					}
					else
					{
							throw new IOException(this.CreateMessage("SEQUENCE", null));
					}
				}
				
				return (tList);
			}
			catch(IOException)
			{
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}

		}

		public List<Byte[]> GetSequence()
		{
			try
			{
				List<Byte[]> tList = new List<Byte[]> ();

				if(!this.IsSequence())
				{
					throw new IOException(this.CreateMessage("SEQUENCE", null));
				}	
				
				// This is the same walk as GetSequenceArray, but children with any tag are
				// accepted. tEnd is where the outer SEQUENCE's content ends.
				int tEnd = this.GetLength() + this.GetCurrentPosition();

				while (this.GetCurrentPosition() < tEnd)
				{ 
					int tPeekLength = PeekLength();
					tList.Add(ReadBytes(tPeekLength));					
				}
				return (tList);
			}
			catch(IOException)
			{
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}

		}

		public Boolean IsSet()
		{
			return(this.Peek() == TagSet);
		}

		public Byte[] GetSet()
		{
			try
			{
				if(!this.IsSet())
				{
					throw new IOException(this.CreateMessage("SET", null));
				}	
				
				int tLength = GetLength();				
				return (ReadBytes(tLength));
			}
			catch(Exception)
			{
				throw;
			}		
		}

		public List<Byte[]> GetSequenceAndSetArray()
		{
			try
			{
				List<Byte[]> tList = new List<Byte[]> ();				
				List<Byte[]> tSequence = GetSequence();

				for (int i = 0; i < tSequence.Count; i++)
				{
					// Each child is decoded by its own decoder starting at position 0, so each
					// child must itself be a SET. GetSet returns that SET's content without its
					// header.
					EbDERDecoder tDecoder = new EbDERDecoder(tSequence[i]);
					tList.Add(tDecoder.GetSet());
				}
				
				return (tList);
			}
			catch(IOException)
			{
				throw;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}
		}

		/// <summary>
		/// Returns the decoder's own array, not a copy, so writing to it changes what later reads
		/// see.
		/// </summary>
		public Byte[] GetDerBytes()
		{
			return derBytes;
		}

		public int GetCurrentPosition()
		{
			return currentPosition;
		}

		/// <summary>
		/// Moves the cursor back to the first byte so the same buffer can be decoded again from the
		/// start.
		/// </summary>
		public void Reset()
		{
			currentPosition = 0;
		}

		public int Peek()
		{
			try
			{
				// Peek does not move the cursor. An index past the end, or a null buffer, becomes
				// an IOException.
				return(derBytes[currentPosition] & 0x00FF);
			}
			catch( Exception tThrowable)
			{
				throw new IOException ("invalid DER format :pos="+ this.GetCurrentPosition() + "(" +  tThrowable.Message + ")");
			}
		}


		/// <summary>
		/// Reads as many length bytes as the low four bits of the first length byte give, then
		/// combines them big-endian. For example, 82 01 00 has a count of 2 and gives 1*256+0 =
		/// 256. The cursor ends just after the last length byte.
		/// </summary>
		internal int GetLongFormLength(int argLongForm)
		{
			int tLength;
			int tRet;
			try 
			{
				tLength = 0;

				int tTmp = argLongForm & 0x0f;
				
				for (int i = 0; i < tTmp; i++) 
				{
					BigInteger u = BigInteger.Pow(new BigInteger(256), tTmp - 1 - i);
					int r = this.derBytes[currentPosition++] & 0xff;

					tLength += (int) u * r;
				}

				tRet = tLength;
			}
			catch ( Exception tThrowable) 
			{
				throw new IOException(this.CreateMessage(tThrowable));
			}

			return tRet;
		}

		/// <summary>
		/// Consumes the tag byte and the length bytes, leaving the cursor on the first content
		/// byte, and returns the content length. A length byte below 0x80 is the length itself, a
		/// byte above 0x80 starts a long form, and exactly 0x80 triggers a scan.
		/// </summary>
		public int GetLength()
		{
			int tLength;
			int tRet;
			try
			{
				tLength = 0;

				// TAG
				int tC = derBytes[currentPosition++] & 0xff;


				// LEN部分
				int tTmp = derBytes[currentPosition++] & 0xff;

				// 準備
				if ( tTmp == 0x80) 
				{	// 長さ部分が0x80の場合は長さはわからない
					// For 0x80, the bytes after the header are scanned without moving the cursor
					// until two zero bytes appear in a row. The count includes both zeros, so
					// content 01 00 00 gives 3. tBefore starts at -1, so a single leading zero
					// cannot end the scan.
					int tStart = currentPosition;
					int tBefore = -1;
					for (;;) 
					{
						tLength++;

						int c = derBytes[tStart++] & 0xff;
						if ( c == 0x00 && tBefore == 0x00) 
						{
							// 0x0000 の場合はID部長さ終わり
							break;
						}
						tBefore = c;
					}
					tRet = tLength;
				}
				else if ( tTmp < 0x80 ) 
				{
					tLength = tTmp;
					tRet = tLength;
				}
				else 
				{ // 長い長さ 0x81 以上
					tLength = GetLongFormLength(tTmp);
					tRet = tLength;
				}
			} 
			catch ( Exception tThrowable) 
			{
				throw new IOException(this.CreateMessage(tThrowable));
			}

			return tRet;
		}

		/// <summary>
		/// Runs GetLength, measures how many header bytes it consumed, and rewinds the cursor by
		/// that amount, so the result is the full element size. For 30 82 01 00, the header is 4
		/// bytes and the content is 256, giving 260.
		/// </summary>
		public int PeekLength()
		{
			int tBeforePosition = currentPosition;
			int tTagLength = this.GetLength();
			int tTagLengthLength = currentPosition - tBeforePosition;
			currentPosition -= tTagLengthLength;
			return (tTagLengthLength + tTagLength);
		}

		
		public  byte[] ReadBytes(int argLength)
		{
			// A null buffer counts as zero bytes remaining, so any positive length is refused
			// before reading starts. A length of zero returns an empty array.
			int tRemaining = (derBytes == null) ? 0 : derBytes.Length - currentPosition;
			if (argLength < 0 || argLength > tRemaining)
			{
				throw new IOException (CreateMessage("invalid length " + argLength, null));
			}

			try
			{
				Byte[] tBytes = new byte[argLength];

				for (int i = 0; i < argLength; i++) 
				{
					tBytes[i] = derBytes[currentPosition++];
				}
			
				return tBytes;
			}
			catch(Exception tThrowable)
			{
				throw new IOException (CreateMessage(tThrowable));
			}
		}


		/// <summary>
		/// Builds the diagnostic text used by the IOExceptions in this class. A failure while
		/// building the text is appended to it rather than thrown, so a broken buffer still yields
		/// a message.
		/// </summary>
		internal string CreateMessage(String argMessage, Exception argThrowable)
		{
			StringBuilder tWork = new StringBuilder();

			try
			{
				if (argMessage != null && argMessage.Trim().Length > 0)
				{
					tWork.Append(argMessage);
				}			

				tWork.Append(" DER format :pos=");
				tWork.Append(GetCurrentPosition());
				tWork.Append(" c=").Append(this.PeekToHexString());				
				if(argThrowable != null)
				{
					tWork.Append( "(" + argThrowable.Message +")");
				}
				tWork.Append(" der=\n").Append(this.ToHexString());
			}
			catch(Exception tThrowable)
			{
				tWork.Append(tThrowable.Message);
			}
			
			return tWork.ToString();
		}

		internal string CreateMessage(Exception argThrowable)
		{
			return this.CreateMessage("invalid", argThrowable);
		}

		/// <summary>
		/// When the cursor is past the end, the text falls back to Peek's error message instead of
		/// a hex byte.
		/// </summary>
		internal string PeekToHexString()
		{
			String tString = "";
			try
			{
				tString = ToHexString(new byte[] { (byte)this.Peek() });
			} 
			catch(Exception tThrowable)
			{
				tString = tThrowable.Message;
			}

			return tString;
		}


		public String ToHexString()
		{
			return ToHexString(GetDerBytes());
		}

		/// <summary>
		/// Each byte becomes two uppercase hex digits followed by a space, so {0x30, 0x03} gives
		/// "30 03 ". A null array yields a short error text instead of an exception.
		/// </summary>
		public static String ToHexString(Byte[] argBytes)
		{
			StringBuilder tBuffer = new StringBuilder();
			try 
			{
				int tSize = argBytes.Length;

				for (int i = 0; i < tSize; i++) 
				{
					tBuffer.Append(string.Format("{0:X2} ", argBytes[i]));
				}
			}
			catch ( Exception tThrowable) 
			{
				tBuffer.Append("\n invalid DER format (" + tThrowable.Message + ")");
			}

			return tBuffer.ToString();
		}

		#endregion	

	}
}
