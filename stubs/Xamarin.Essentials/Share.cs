// Stand-in for Xamarin.Essentials' Share: files handed to another app. There is no other app here: the stand-in keeps
// the files of the last request (none is a request too), each of which must exist (a file that does not is refused, as the phone could not
// hand it on).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public sealed class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        }

        public string FullPath { get; }
    }

    public sealed class ShareMultipleFilesRequest
    {
        public List<ShareFile> Files { get; set; }
    }

    public static class Share
    {
        private static IReadOnlyList<string> lastShared = new string[0];

        /// <summary>Stand-in only: the full paths of the files last shared.</summary>
        public static IReadOnlyList<string> LastShared => lastShared;

        public static Task RequestAsync(ShareMultipleFilesRequest request)
        {
            if (request?.Files == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            var missing = request.Files.FirstOrDefault(f => !File.Exists(f.FullPath));
            if (missing != null)
            {
                throw new FileNotFoundException("A file to share does not exist.", missing.FullPath);
            }
            lastShared = request.Files.Select(f => f.FullPath).ToList();
            return Task.CompletedTask;
        }
    }
}
