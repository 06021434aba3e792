/*
 * Stands in for the REST interface by adding one fixed globalhash entry to the caller's
 * dictionary, then yielding a frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ContentManagerMockNetworkInterface : IContentManagerNetworkInterface
{
    public ContentManagerMockNetworkInterface()
    {
    }

    public IEnumerator getLatestContent(IDictionary<string, object> args, IDictionary<string, object> response)
    {
        response.Add("globalhash", "abc291fb2449e65220bdee62e6513a01367ce2fc");
        yield return null;
    }
}
