/*
 * Values count up from 0 in the order declared. E00000 to E00030 take 0 to 30, so E00105 is 31 and
 * Unknown is 32.
 */
using System.Resources;

namespace NordeRexSharedProject.Models
{
	public enum ErrorCode
	{
		E00000,
		E00001,
		E00002,
		E00003,
		E00004,
		E00005,
		E00006,
		E00007,
		E00008,
		E00009,
		E00010,
		E00011,
		E00012,
		E00013,
		E00014,
		E00015,
		E00016,
		E00017,
		E00018,
		E00019,
		E00020,
		E00021,
		E00022,
		E00023,
		E00024,
		E00025,
		E00026,
		E00027,
		E00028,
		E00029,
		E00030,
		E00105,
		Unknown
	}

}
