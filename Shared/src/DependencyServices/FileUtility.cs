/*
 * Resolves paths under the app's Personal folder and wraps basic file and directory operations,
 * and is registered as a Xamarin.Forms dependency. Images cross the boundary as base64 strings.
 * SaveImage decodes them and re-encodes them as JPEG, GetImage returns the file bytes as base64
 * (or null if absent), and DeleteImage removes the file. All three image methods build the same
 * path from fileName, so an image saved under one name is found by the others under that name.
 */
using System;

using VelneNia.DependencyInterfaces;
using System.IO;
using Android.Graphics;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.FileUtility))]

namespace Shared.DependencyServices
{
    public class FileUtility : IFileUtility
    {
        public string GetDatabaseFilePath(string databaseFileName)
        {
            string directoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            return Path.Combine(directoryPath, databaseFileName);
        }

        public string GetBlobStorageFolderPath(string blobStorageFolderName)
        {
            string directoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            return Path.Combine(directoryPath, blobStorageFolderName);
        }

        public bool FileDoesExist(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// File.Delete does nothing when the file is absent, but throws if its directory does not
        /// exist.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        public bool DirectoryDoesExist(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public void CreateDirectory(string directoryPath)
        {
            // Creates any missing parent directories and does nothing if the directory already
            // exists.
            Directory.CreateDirectory(directoryPath);
        }

        public void SaveImage(string fileName, string stringImage)
        {
            var documentsDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // The folder path and fileName are joined by plain string concatenation. fileName
            // therefore needs a leading separator, e.g. "/photo.jpg", to land inside the folder.
            string filePath = Path.Combine(documentsDirectory + fileName);

            byte[] byteImage = Convert.FromBase64String(stringImage);
            Bitmap image = BitmapFactory.DecodeByteArray(byteImage, 0, byteImage.Length);
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                // Re-encodes as JPEG at quality 90 whatever format the base64 held, so a PNG comes
                // back from GetImage as JPEG bytes.
                image.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
            }
        }

        public string GetImage(string fileName)
        {
            var documentsDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string filePath = Path.Combine(documentsDirectory + fileName);

            if (File.Exists(filePath))
            {
                return Convert.ToBase64String(File.ReadAllBytes(filePath));
            }

            return null;
        }

        public void DeleteImage(string fileName)
        {
            var documentsDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string filePath = Path.Combine(documentsDirectory + fileName);

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }
}
