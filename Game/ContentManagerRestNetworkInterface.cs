/*
 * Fetches the latest content from the backend's content endpoint for ContentManager and writes the
 * reply into the dictionary the caller supplies. When the user is logged in, it issues
 * Game.NetworkRequest and polls a local flag each frame until the success or error callback clears
 * it. Otherwise it leaves the dictionary untouched.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ContentManagerRestNetworkInterface : IContentManagerNetworkInterface
{
    public ContentManagerRestNetworkInterface()
    {
    }

    public IEnumerator getLatestContent(IDictionary<string, object> args, IDictionary<string, object> response)
    {
        if (ZalnoviaBackend.Get.IsLoggedIn)
        {
            const int cKeyLength = 3;
            // Captured by both callbacks; the wait loop below keeps yielding while it stays true.
            bool submitting = true;

            Game.NetworkRequest("api/content/latest",
                                args,
                                delegate(IDictionary<string, object> executeResponse)
                                {
                                    foreach (KeyValuePair<string, object> pair in executeResponse)
                                    {
                                        // With a Dictionary, Add throws on a key that is already
                                        // present; ContentManager passes a fresh empty one.
                                        response.Add(pair.Key, pair.Value);
                                    }
                                    submitting = false;
                                },
                                delegate (int error, string errorResponse)
                                {
                                    Debug.LogError("Error getting the latest content: " + error + ": " + errorResponse);

                                    // ContentManager checks for "errorCode" to report failure and
                                    // to skip caching this reply.
                                    response.Add("errorCode", error);
                                    response.Add("errormessage", errorResponse);
                                    submitting = false;
                                }, false, cKeyLength);

            while (submitting)
            {
                yield return null;
            }
        }
        
        // Runs on every path, so even a logged-out call takes one frame.
        yield return null;
    }
}
