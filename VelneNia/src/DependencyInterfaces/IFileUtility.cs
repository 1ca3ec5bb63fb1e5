/*
 * Declares file-system helpers: resolving database and blob folder paths, checking, creating and
 * deleting files and folders, and saving, reading and deleting images held as strings.
 */
using Xamarin.Forms;

namespace VelneNia.DependencyInterfaces
{
	public interface IFileUtility
	{
        string GetDatabaseFilePath(string databaseFileName);

        string GetBlobStorageFolderPath(string blobStorageFolderName);

		bool FileDoesExist(string filePath);

		void DeleteFile(string filePath);

		bool DirectoryDoesExist(string directoryPath);

		void CreateDirectory(string directoryPath);

		void SaveImage(string fileName, string stringImage);

		string GetImage(string fileName);

		void DeleteImage(string fileName);
	}
}
