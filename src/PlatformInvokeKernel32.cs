using System;
using System.IO;

namespace VaultClientUILib
{
	/// <summary>
	/// The drive type query of kernel32, answered through System.IO.DriveInfo so that it also
	/// works where kernel32 does not exist (under Mono, drives are mount points).
	/// </summary>
	public class PlatformInvokeKernel32
	{
		/// <summary>
		/// The Win32 drive types, with their Win32 values.
		/// </summary>
		public enum DriveTypes
		{
			DRIVE_UNKNOWN = 0,
			DRIVE_NO_ROOT_DIR = 1,
			DRIVE_REMOVABLE = 2,
			DRIVE_FIXED = 3,
			DRIVE_REMOTE = 4,
			DRIVE_CDROM = 5,
			DRIVE_RAMDISK = 6
		}

		/// <summary>
		/// Gets the type of a drive. Like the Win32 call, it never throws.
		/// </summary>
		/// <param name="root">the root of the drive</param>
		/// <returns>DRIVE_NO_ROOT_DIR for a root that does not exist, DRIVE_UNKNOWN for one
		/// whose type cannot be read</returns>
		public static DriveTypes GetDriveType(string root)
		{
			try
			{
				// Under Mono the drives are the mount points.
				foreach (DriveInfo drive in DriveInfo.GetDrives())
				{
					if (string.Equals(drive.Name, root, StringComparison.OrdinalIgnoreCase))
					{
						// DriveType numbers its members as the Win32 call does.
						return (DriveTypes)drive.DriveType;
					}
				}
				return DriveTypes.DRIVE_NO_ROOT_DIR;
			}
			catch
			{
				return DriveTypes.DRIVE_UNKNOWN;
			}
		}
	}
}
