/*
 * Dictionary of named API models that can tell whether it differs from an earlier set and can pick
 * out the first error any entry carries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PelnoTra.Helpers;

namespace PelnoTra.Models
{
    public class BaseAPIModelDict : Dictionary<string, BaseAPIModel>
    {
        /// <summary>
        /// Returns true when prev is null or when a key present in both dictionaries has differing
        /// JSONResponse text. A key found on only one side counts as no change, so new {a,b}
        /// against prev {a} with equal text for a gives false.
        /// </summary>
        public bool Updated(BaseAPIModelDict prev)
        {
            if (prev == null)
            {
                return true;
            }
            //lets do cheap json checks
            foreach (var kvpnew in this)
            {
                BaseAPIModel baseAPIModelPrev;
                prev.TryGetValue(kvpnew.Key, out baseAPIModelPrev);
                if (baseAPIModelPrev != null && kvpnew.Value.JSONResponse != baseAPIModelPrev.JSONResponse)
                {
                    return true;
                }
            }

            foreach (var kvpold in prev)
            {
                BaseAPIModel baseAPIModelNew;
                TryGetValue(kvpold.Key, out baseAPIModelNew);
                if (baseAPIModelNew != null && kvpold.Value.JSONResponse != baseAPIModelNew.JSONResponse)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first non-null Error in the dictionary's enumeration order, skipping null
        /// entries.
        /// </summary>
        public Error GetFirstError()
        {
            foreach (BaseAPIModel baseAPIModel in this.Values)
            {
                if (baseAPIModel?.Error != null)
                {
                    return baseAPIModel?.Error;
                }
            }
            return null;
        }
    }
}
