/*
 * Lists strings for a directory, returns a string for one path given a timeout that defaults to 30
 * minutes, uploads an IFormFile and removes objects.
 */
using Microsoft.AspNetCore.Http;
using System.Dynamic;

namespace Solvono.Infrastructure.Services.ObjectStorage;

public interface IObjectStorageService
{
    Task<List<string>> GetAllFilesInDirectory(string directoryName);
    string GetObject(string filePath, int timeOutInMinutes = 30);
    Task<dynamic> CreateObject(string filePathAndName, IFormFile file);
    Task<ExpandoObject> RemoveObject(string filePathAndName);
}
