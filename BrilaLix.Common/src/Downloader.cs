/*
 * Download calls DownloadOnce in a loop until one pass succeeds or the attempt count is used up.
 * Each pass opens a new request and recreates the file from its start, so what a failed pass wrote
 * is overwritten. The callbacks run on the thread that called Download.
 */
using System;
using System.IO;
using System.Net;

namespace BrilaLix.Common
{
    /// <summary>
    /// Downloads one file, trying up to the given number of times, and reports progress,
    /// completion or the last error through callbacks.
    /// </summary>
    public class Downloader
    {
        private readonly int mAttempts;
        private readonly string mUrl;
        private readonly string mFilePath;

        public Downloader(int attempts, string url, string filePath)
        {
            mAttempts = attempts;
            mUrl = url;
            mFilePath = filePath;
        }

        public void Download(Action<int> progress, Action<string> completed, Action<Exception> error)
        {
            // The count starts at 1, so an attempt count of 0 or less still makes one try and
            // reports its error. An exception from the progress callback counts as a failed
            // attempt too.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    DownloadOnce(progress);
                    completed(mFilePath);
                    return;
                }
                catch (Exception e)
                {
                    if (attempt >= mAttempts)
                    {
                        error(e);
                        return;
                    }
                }
            }
        }

        private void DownloadOnce(Action<int> progress)
        {
            using (WebResponse response = WebRequest.Create(mUrl).GetResponse())
            using (Stream input = response.GetResponseStream())
            using (Stream output = File.Create(mFilePath))
            {
                byte[] buffer = new byte[64 * 1024];
                long total = 0;
                int read, lastPercent = -1;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    total += read;
                    // This is the percent of the bytes the server declared: 32 768 of 131 072
                    // bytes gives 25, and progress is called only when the number changes. With no
                    // known length, where ContentLength is -1, it stays 0.
                    int percent = response.ContentLength > 0 ? (int)(total * 100 / response.ContentLength) : 0;
                    if (percent != lastPercent)
                        progress(lastPercent = percent);
                }
            }
        }
    }
}
