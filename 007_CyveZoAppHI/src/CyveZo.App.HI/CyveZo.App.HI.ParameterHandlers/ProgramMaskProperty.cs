/*
 * Decodes a four-byte platform property into a BitVector of 11 labeled programs. When the first
 * two bytes are both zero, each byte has its bit order reversed and the byte order is flipped
 * before the vector is built. Otherwise Data is used as it is. Null data, or data of any length
 * other than four, gives an all-zero vector.
 */
using Common;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI
{
	public class ProgramMaskProperty : PlatformProperty
	{
		const int NB_OF_HI_PROGRAMS = 11;

		readonly string[] LABELS_FOR_PROGRAMS = new string[] {
			"P1",
			"P2",
			"P3",
			"P4",
			"--",
			"AP",
			"SA",
			"SB",
			"SC",
			"IP",
			"BT"
		};

		/// <summary>
		/// bitSwap1, bitSwap2 and bitSwap4 swap adjacent 1-, 2- and 4-bit groups. Applied in that
		/// order to a byte, they reverse its bits; for example, 0x01 becomes 0x80.
		/// </summary>
		uint bitSwap1(uint x)
		{
			uint mask1 = 0x55555555;
			return ((x & mask1) << 1) | ((x & (~mask1)) >> 1);
		}

		uint bitSwap2(uint x)
		{
			uint mask2 = 0x33333333;
			return ((x & mask2) << 2) | ((x & (~mask2)) >> 2);
		}

		uint bitSwap4(uint x)
		{
			uint mask4 = 0x0f0f0f0f;
			return ((x & mask4) << 4) | ((x & (~mask4)) >> 4);
		}

		private byte swapBits(byte value)
		{
			return (byte)bitSwap4(bitSwap2(bitSwap1(value)));
		}

		public BitVector GetProgramMask()
		{
			if (Data != null && Data.Length == 4)
			{
				if (Data[0] == 0 && Data[1] == 0)
				{
					// HA 3.00.80 heavily swaps the bits and also has byte ordering messed up.
					// This fixes both issues
					var fixedData = new byte[4];
					for (int i = 0; i < 4; ++i)
					{
						// Byte i goes to position 3 - i, so Data {0,0,0,0x01} becomes
						// {0x80,0,0,0}.
						fixedData[4 - i - 1] = swapBits(Data[i]);
					}
					return new BitVector(fixedData, NB_OF_HI_PROGRAMS, LABELS_FOR_PROGRAMS);
				}
				else
				{
					return new BitVector(Data, NB_OF_HI_PROGRAMS, LABELS_FOR_PROGRAMS);
				}
			}
			return new BitVector(new byte[4], NB_OF_HI_PROGRAMS, LABELS_FOR_PROGRAMS);
		}

		public override string ToString()
		{
			return GetProgramMask().ToString();
		}

	}
}
