// Stands in for Steam's cloud storage (Steamworks): no account, so the cloud is off, holds no files
// and takes no writes.
namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		public static bool IsCloudEnabledForAccount()
		{
			return false;
		}

		public static bool IsCloudEnabledForApp()
		{
			return false;
		}

		public static void SetCloudEnabledForApp(bool bEnabled)
		{
		}

		public static bool GetQuota(out ulong pnTotalBytes, out ulong puAvailableBytes)
		{
			pnTotalBytes = 0;
			puAvailableBytes = 0;
			return false;
		}

		public static int GetFileCount()
		{
			return 0;
		}

		public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
		{
			pnFileSizeInBytes = 0;
			return "";
		}

		public static long GetFileTimestamp(string pchFile)
		{
			return 0;
		}

		public static bool FileExists(string pchFile)
		{
			return false;
		}

		public static int GetFileSize(string pchFile)
		{
			return 0;
		}

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			return 0;
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			return false;
		}

		public static bool FileDelete(string pchFile)
		{
			return false;
		}

		public static UGCFileWriteStreamHandle_t FileWriteStreamOpen(string pchFile)
		{
			// Never opens a stream; Steam returns a live handle for a valid file name.
			return UGCFileWriteStreamHandle_t.Invalid;
		}

		public static bool FileWriteStreamWriteChunk(UGCFileWriteStreamHandle_t writeHandle, byte[] pvData, int cubData)
		{
			return false;
		}

		public static bool FileWriteStreamClose(UGCFileWriteStreamHandle_t writeHandle)
		{
			return false;
		}
	}
}
