using System;
using System.Collections;
using System.Globalization;
using System.Text;
using DRAVEVIO.Robotics.Tps;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    /// <summary>
    /// Used to determine when a part is safe to start
    /// </summary>
	[Flags]
	public enum ValidPositions : byte
	{
		ShowAtSafe = 1,
		ShowAtService = 2,
		/// <summary>
		/// Value 3 is the bitwise union of ShowAtSafe and ShowAtService.
		/// </summary>
		ShowAtSafeAndService = 3,
		/// <summary>
		/// All bits set, so this value passes every mask test against ShowAtSafe or ShowAtService.
		/// </summary>
		ShowAlways = 255
	}

    /// <summary>
    /// Used to determine why a part has not started
    /// </summary>
    public enum DisabledMenuReason
    {
        BlockAllTasks,
        Running,
        Ready,
        UserLevel,
        ValidStation,
        ValidPosition,
        Unknown
    };

    public sealed class Utilities
	{
#pragma warning disable 1591
		public static DisabledMenuReason MenuDisabledReason(TaskState state, MenuData menu)
		{
			byte AtSafe = (byte)ValidPositions.ShowAtSafe;
			byte AtService = (byte)ValidPositions.ShowAtService;
			// This holds ShowAlways (255), not ShowAtSafeAndService (3), so only the value 255 takes
			// the early path.
			byte Always = (byte)ValidPositions.ShowAlways;

			// The checks run in a fixed order and the first failing one is reported, so
			// BlockAllTasks outranks Running, Ready and the rest.
			if (state.BlockAllTasks)
			{
				return DisabledMenuReason.BlockAllTasks;
			}

			if (state.Running)
			{
				if (state.Ready)
				{
					if (!state.AfterError || (state.AfterError && menu.AllowAfterError))
					{
						// Passes only when every bit of state.Station is also set in
						// menu.ValidStation; for example station 0x02 against menu 0x03 passes,
						// against 0x01 it fails.
						if ((menu.ValidStation & state.Station) == state.Station)
						{
							// Allows the menu when its MinUserLevel is at or above the state's
							// UserLevel.
							if (menu.MinUserLevel >= state.UserLevel)
							{
								if (menu.ValidPosition == Always)
								{
									// Unknown is returned when all checks pass, so callers treat
									// it as "not disabled".
									return DisabledMenuReason.Unknown;
								}
								else if ((state.AtSafe && (menu.ValidPosition & AtSafe) == AtSafe) ||
									(state.AtService && (menu.ValidPosition & AtService) == AtService))
								{
									return DisabledMenuReason.Unknown;
								}
								else
								{
									return DisabledMenuReason.ValidPosition;
								}
							}
							else
							{
								return DisabledMenuReason.UserLevel;
							}
						}
						else
						{
							return DisabledMenuReason.ValidStation;
						}
					}
				}
				else
				{
					return DisabledMenuReason.Ready;
				}
			}
			else
			{
				return DisabledMenuReason.Running;
			}

			// Reached only when the task is after an error and the menu does not allow that case,
			// which is also reported as Unknown.
			return DisabledMenuReason.Unknown;
		}

		public static byte GetStationMask(int stationNo)
		{
			// Station 1 gives 0x01 and station 8 gives 0x80; stationNo must be 1 to 8, because the
			// shift is done on an int and the cast keeps only the low byte.
			return (byte)(1 << (stationNo - 1));
		}

        /// <summary>
        /// Format a byte value as a comma-separated string for the valid station
        /// (uses 1-based values, i.e. Station 1 = bitmask 0x01 = byte 1)
        /// </summary>
        /// <param name="stations"></param>
        /// <param name="taskName"></param>
        /// <returns></returns>
        public static string StationByte2String(byte stations, string taskName)
		{
			// BitArray puts bit 0 at index 0, so index i stands for station i + 1; for example a
			// value of 0x05 gives stations 1 and 3.
			BitArray bitMask = new BitArray(new byte[]{ stations });
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < 8; i++)
			{
				if (bitMask[i])
				{
                    // Stations that are set in the mask but not available for taskName are left
                    // out of the text.
                    if (TaskMenus.StationAvailable(taskName, i + 1))
                    {
					    sb.Append(string.Format(CultureInfo.CurrentCulture, "{0}, ", i + 1));
                    }
				}
			}

			// With no stations listed the result is an empty string; otherwise 0x05 becomes "1,
			// 3".
			if (sb.Length > 2)
			{
				// Remove the terminating ", " from the string contents
				sb.Remove(sb.Length - 2, 2);
			}

			return sb.ToString();
		}
#pragma warning restore
    }
}
