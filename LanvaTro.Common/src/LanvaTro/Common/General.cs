/*
 * Two helpers: AsyncHelper blocks on asynchronous work by running it on the thread pool, and
 * Helpers builds random strings and file or stream digests. Both random builders draw each
 * character through NextIndex, which reads four bytes at a time from a cryptographic generator and
 * redraws values that would bias the modulo. The hash methods create a SHA-1 or MD5 hasher and
 * pass it to a shared GetHash. GetHash opens the file when given a path and returns the digest as
 * Base64 without padding.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanvaTro.Common.Caching;
using Microsoft.Extensions.DependencyInjection;

namespace LanvaTro.Common
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Uses the default scheduler, so the delegate and its awaits continue on pool threads
        /// rather than on a SynchronizationContext that the blocked caller may own.
        /// </summary>
        private static readonly TaskFactory _myTaskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        /// <summary>Runs the asynchronous work on the thread pool and waits for it, so that a constructor can await it.</summary>
        public static void RunSync(Func<Task> func)
        {
            // StartNew returns a Task<Task>, and Unwrap waits for the inner task.
            // GetAwaiter().GetResult() rethrows that task's exception itself rather than wrapping
            // it in an AggregateException.
            _myTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }

    public class Helpers
    {

        ///<summary>
        ///  Generates a random string with the given length
        ///</summary>
        ///<param name="pNumCharacters">Size of the string</param>
        public static string GenerateNewKey(int pNumCharacters)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            using (var random = RandomNumberGenerator.Create())
            {
                // Repeat yields the alphabet once per character, and each copy contributes one
                // random character; a length of 0 gives an empty string.
                return new string(Enumerable.Repeat(chars, pNumCharacters)
                    .Select(s => s[NextIndex(random, s.Length)]).ToArray());
            }
        }

        ///<summary>
        ///  Generates a to human looking password
        ///</summary>
        ///<param name="passwordLength">Size of the string</param>
        public static string PasswordGenerator(int passwordLength)
        {
            // Leaves out I, O, 0 and 1, so characters that look alike are never mixed up.
            const string allowableChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var password = new char[passwordLength];
            using (var random = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < passwordLength; i++)
                {
                    password[i] = allowableChars[NextIndex(random, allowableChars.Length)];
                }
            }

            return new string(password);
        }

        private static int NextIndex(RandomNumberGenerator random, int maxExclusive)
        {
            var buffer = new byte[4];
            // Rejection sampling: for maxExclusive 36, uint.MaxValue % 36 is 3, so limit is
            // 4294967292. The four highest values are redrawn, which leaves 36 × 119304647 equally
            // likely values. maxExclusive must be positive.
            var limit = uint.MaxValue - (uint.MaxValue % (uint)maxExclusive);
            uint value;
            do
            {
                random.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);
            return (int)(value % (uint)maxExclusive);
        }

        public static string GetSHA1Hash(string filePath)
        {
            using (var hasher = new System.Security.Cryptography.SHA1CryptoServiceProvider())
            {
                return GetHash(filePath, hasher);
            }
        }
        public static string GetSHA1Hash(Stream s)
        {
            using (var hasher = new System.Security.Cryptography.SHA1CryptoServiceProvider())
            {
                return GetHash(s, hasher);
            }
        }

        public static string GetMD5Hash(string filePath)
        {
            using (var hasher = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                return GetHash(filePath, hasher);
            }
        }
        public static string GetMD5Hash(Stream s)
        {
            using (var hasher = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                return GetHash(s, hasher);
            }
        }

        private static string GetHash(string filePath, System.Security.Cryptography.HashAlgorithm hasher)
        {
            // FileShare.ReadWrite lets the file be hashed while another process still has it open
            // for writing.
            using (var data = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                return GetHash(data, hasher);
            }
        }
        private static string GetHash(Stream s, System.Security.Cryptography.HashAlgorithm hasher)
        {
            // Hashes from the stream's current position to its end and leaves the stream open. A
            // 20-byte SHA-1 digest becomes 27 characters once the '=' padding is trimmed, and a
            // 16-byte MD5 digest becomes 22.
            return Convert.ToBase64String(hasher.ComputeHash(s)).TrimEnd('=');
        }

    }
}
