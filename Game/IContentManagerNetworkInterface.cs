using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Where ContentManager gets the game's content from: getLatestContent fills response with it.
/// </summary>
public interface IContentManagerNetworkInterface
{
    IEnumerator getLatestContent(IDictionary<string, object> args, IDictionary<string, object> response);
}
