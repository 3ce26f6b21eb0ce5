/*
 * Lists, checks and deletes cookie entries in the WinINet URL cache through the Win.Api wrappers.
 * GetAll enumerates entries matching the 'Cookie:' pattern and reads each entry's source URL name
 * from an unmanaged buffer. Exist compares a name against that list, and Delete removes one entry
 * by name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static PelvoVo.Win;

namespace PelvoVo
{
    static class UrlCookies
    {
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// The first call passes a null buffer so the API reports the needed size in
        /// CacheEntryInfoBufferSize; the second call uses a buffer of that size. A zero handle
        /// means no entry could be read, and an empty array is returned.
        /// </summary>
        public static string[] GetAll()
        {
            List<string> sRet = new List<string>();
            UInt32 CacheEntryInfoBufferSize = 0;
            Api.FindFirstUrlCacheEntryW("Cookie:", IntPtr.Zero, ref CacheEntryInfoBufferSize);

            IntPtr lpCacheEntry = Marshal.AllocHGlobal((int)CacheEntryInfoBufferSize);
            IntPtr hEnumCookie = Api.FindFirstUrlCacheEntryW("Cookie:", lpCacheEntry, ref CacheEntryInfoBufferSize);
            if(hEnumCookie == IntPtr.Zero)
            {
                Marshal.FreeHGlobal(lpCacheEntry);
                return sRet.ToArray();
            }

            do
            {
                var strCache = Marshal.PtrToStringUni(((Api.INTERNET_CACHE_ENTRY_INFOW)Marshal.PtrToStructure(lpCacheEntry, typeof(Api.INTERNET_CACHE_ENTRY_INFOW))).lpszSourceUrlName);
                sRet.Add(strCache);

                // adjust buffer size if necessary
                CacheEntryInfoBufferSize = 0;
                Api.FindNextUrlCacheEntryW(hEnumCookie, IntPtr.Zero, ref CacheEntryInfoBufferSize);
                lpCacheEntry = Marshal.ReAllocHGlobal(lpCacheEntry, (IntPtr)CacheEntryInfoBufferSize);
            }
            while (Api.FindNextUrlCacheEntryW(hEnumCookie, lpCacheEntry, ref CacheEntryInfoBufferSize));

            Api.FindCloseUrlCache(hEnumCookie);
            Marshal.FreeHGlobal(lpCacheEntry);
            return sRet.ToArray();
        }

        public static bool Exist(string name)
        {
            string[] cookies = GetAll();
            foreach (var item in cookies)
            {
                // Compares case-insensitively, with culture-aware lowercasing, against the full
                // source URL names that GetAll returns.
                if (item.ToLower() == name.ToLower()) return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the cache entry with exactly this name and returns the API's success flag.
        /// </summary>
        public static bool Delete(string name)
        {
            Log.Write("delete {0}", name);
            return Api.DeleteUrlCacheEntry(name);
        }
    }
}
