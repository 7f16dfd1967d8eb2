/*
 * Rebuilds one saved file's object from dataAsByteArray by walking the fields in structureFields
 * for that file and reading each field's bytes in order, picking the reader by the field's exact
 * type. A cursor (position) is shared by small reader lambdas, so the byte layout must match the
 * field order exactly. The first and last fields must both hold the file's unique code, and every
 * byte must be used. Only after all of this does the object reach the file's load function, and
 * any mismatch throws instead.
 */
#region usings
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
#endregion

namespace AvatarGrandPrix2
{
	public partial class Storage
	{
		#region byte array functions
		// The exact inverse of putDataStructureInByteArray: rebuilds the file's structure from dataAsByteArray and hands it to its load function.
		// A file that doesn't match its structure (wrong unique code, too short, too long) throws, so the caller loads the defaults and reports the error.
		void putByteArrayIntoDataStructure(int fileIndex)
		{
			// Every reader lambda below captures this one cursor and moves it past what it reads,
			// so reads happen strictly in field order.
			int position = 0;
			int bytesForStringLength = bytesForStringLengths[fileIndex];

			// BitConverter reads in the machine's byte order and throws if fewer than 4 (or 8)
			// bytes remain.
			Func<int> readInt = () => { int value = BitConverter.ToInt32(dataAsByteArray, position); position += 4; return value; };
			Func<long> readLong = () => { long value = BitConverter.ToInt64(dataAsByteArray, position); position += 8; return value; };
			Func<byte> readByte = () => dataAsByteArray[position++];
			// Counts are bounded by the bytes still unread, so a corrupt count such as
			// 2,000,000,000 with 50 bytes left throws rather than allocating a huge array.
			Func<int> readCount = () => { int count = readInt(); if (count < 0 || count > dataAsByteArray.Length - position) throw new Exception("BS: Bad length when loading structure."); return count; };
			Func<string> readString = () =>
			{
				int length = 0;
				// The string length is stored little-endian in bytesForStringLength bytes; with 2
				// bytes 0x2C 0x01 it is 44 + 1 * 256 = 300.
				for (int j = 0, multiplier = 1; j < bytesForStringLength; j++, multiplier *= 256)
					length += readByte() * multiplier;
				// GetString throws if the length runs past the end of the data.
				string s = Encoding.UTF8.GetString(dataAsByteArray, position, length);
				position += length;
				return s;
			};

			// The file's data type needs a public parameterless constructor for
			// Activator.CreateInstance.
			object loadObject = Activator.CreateInstance(dataTypes[fileIndex]);
			FieldInfo[] fields = structureFields[fileIndex];
			for (int i = 0; i < fields.Length; i++)
			{
				Type fieldType = fields[i].FieldType;
				object fieldObject;
				if (fieldType == typeof(int))
					fieldObject = readInt();
				else if (fieldType == typeof(bool))
					fieldObject = readByte() != 0;
				else if (fieldType == typeof(bool[]))
				{
					bool[] array = new bool[readCount()];
					for (int j = 0; j < array.Length; j++)
						array[j] = readByte() != 0;
					fieldObject = array;
				}
				else if (fieldType == typeof(string))
					fieldObject = readString();
				else if (fieldType == typeof(byte))
					fieldObject = readByte();
				else if (fieldType == typeof(byte[]))
				{
					byte[] array = new byte[readCount()];
					for (int j = 0; j < array.Length; j++)
						array[j] = readByte();
					fieldObject = array;
				}
				else if (fieldType == typeof(int[,]))
				{
					// The first dimension's count is read before the second. Elements follow row
					// by row, so a 2x3 array holds [0,0], [0,1], [0,2], [1,0] and so on.
					int[,] array = new int[readCount(), readCount()];
					for (int x = 0; x < array.GetLength(0); x++)
						for (int y = 0; y < array.GetLength(1); y++)
							array[x, y] = readInt();
					fieldObject = array;
				}
				else if (fieldType == typeof(string[,]))
				{
					string[,] array = new string[readCount(), readCount()];
					for (int x = 0; x < array.GetLength(0); x++)
						for (int y = 0; y < array.GetLength(1); y++)
							array[x, y] = readString();
					fieldObject = array;
				}
				else if (fieldType == typeof(DateTime[,]))
				{
					// Each DateTime is stored as its 8-byte tick count.
					DateTime[,] array = new DateTime[readCount(), readCount()];
					for (int x = 0; x < array.GetLength(0); x++)
						for (int y = 0; y < array.GetLength(1); y++)
							array[x, y] = new DateTime(readLong());
					fieldObject = array;
				}
				else if (fieldType == typeof(List<int>[]))
				{
					// Jagged layout: the outer count comes first, then for each list its own count
					// followed by its items.
					List<int>[] array = new List<int>[readCount()];
					for (int j = 0; j < array.Length; j++)
					{
						array[j] = new List<int>();
						for (int k = readCount(); k > 0; k--)
							array[j].Add(readInt());
					}
					fieldObject = array;
				}
				else if (fieldType == typeof(List<string>[]))
				{
					List<string>[] array = new List<string>[readCount()];
					for (int j = 0; j < array.Length; j++)
					{
						array[j] = new List<string>();
						for (int k = readCount(); k > 0; k--)
							array[j].Add(readString());
					}
					fieldObject = array;
				}
				else if (fieldType == typeof(List<DateTime>[]))
				{
					List<DateTime>[] array = new List<DateTime>[readCount()];
					for (int j = 0; j < array.Length; j++)
					{
						array[j] = new List<DateTime>();
						for (int k = readCount(); k > 0; k--)
							array[j].Add(new DateTime(readLong()));
					}
					fieldObject = array;
				}
				else if (fieldType == typeof(long[,]))
				{
					long[,] array = new long[readCount(), readCount()];
					for (int x = 0; x < array.GetLength(0); x++)
						for (int y = 0; y < array.GetLength(1); y++)
							array[x, y] = readLong();
					fieldObject = array;
				}
				else if (fieldType == typeof(string[]))
				{
					string[] array = new string[readCount()];
					for (int j = 0; j < array.Length; j++)
						array[j] = readString();
					fieldObject = array;
				}
				else if (fieldType == typeof(List<long>[,]))
				{
					// Each cell of the grid carries its own count before its longs, so cells may
					// differ in length.
					List<long>[,] array = new List<long>[readCount(), readCount()];
					for (int x = 0; x < array.GetLength(0); x++)
						for (int y = 0; y < array.GetLength(1); y++)
						{
							array[x, y] = new List<long>();
							for (int z = readCount(); z > 0; z--)
								array[x, y].Add(readLong());
						}
					fieldObject = array;
				}
				else if (fieldType == typeof(long))
					fieldObject = readLong();
				else if (fieldType == typeof(List<string>))
				{
					List<string> list = new List<string>();
					for (int j = readCount(); j > 0; j--)
						list.Add(readString());
					fieldObject = list;
				}
				else if (fieldType == typeof(List<int>))
				{
					List<int> list = new List<int>();
					for (int j = readCount(); j > 0; j--)
						list.Add(readInt());
					fieldObject = list;
				}
				else if (fieldType == typeof(List<long[,]>))
				{
					// Each list entry is a full 2D block with its own two dimension counts ahead
					// of its values.
					List<long[,]> list = new List<long[,]>();
					for (int j = readCount(); j > 0; j--)
					{
						long[,] array = new long[readCount(), readCount()];
						for (int x = 0; x < array.GetLength(0); x++)
							for (int y = 0; y < array.GetLength(1); y++)
								array[x, y] = readLong();
						list.Add(array);
					}
					fieldObject = list;
				}
				else if (fieldType == typeof(List<byte[,]>))
				{
					List<byte[,]> list = new List<byte[,]>();
					for (int j = readCount(); j > 0; j--)
					{
						byte[,] array = new byte[readCount(), readCount()];
						for (int x = 0; x < array.GetLength(0); x++)
							for (int y = 0; y < array.GetLength(1); y++)
								array[x, y] = readByte();
						list.Add(array);
					}
					fieldObject = list;
				}
				else if (fieldType == typeof(List<byte>))
				{
					List<byte> list = new List<byte>();
					for (int j = readCount(); j > 0; j--)
						list.Add(readByte());
					fieldObject = list;
				}
				else
				{
					// An unsupported field type stops the load rather than leaving the cursor
					// misaligned for every later field.
					throw new Exception("BS: Field type not recognized (" + fieldType.ToString() + ") when loading structure.");
				}

				// The first and last fields are the file's unique code
				if ((i == 0 || i == fields.Length - 1) && (fieldType != typeof(int) || (int)fieldObject != uniqueCodes[fileIndex]))
				{
					// The check runs after the field is read but before SetValue. A structure
					// whose first or last field is not an int therefore always fails here.
					throw new Exception("BS: Unique code doesn't match when loading structure.");
				}
				fields[i].SetValue(loadObject, fieldObject);
			}
			// Left-over bytes mean the data was written for a different structure, for example one
			// with an extra field, so the file is rejected.
			if (position != dataAsByteArray.Length)
			{
				throw new Exception("BS: Data left over when loading structure.");
			}
			// The load function only ever receives an object that passed every check above.
			loadFunctions[fileIndex](loadObject);
		}
		#endregion
	}
}
