using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The card manager's requests. Each is a coroutine that fills the response dictionary it is given
/// and ends when the answer is in; a failure leaves "errorCode" in it.
/// </summary>
public interface ICardManagerNetworkInterface
{
    IEnumerator upgradeCard(Dictionary<string, object> args, Dictionary<string, object> response);

    IEnumerator debugAddCard(Dictionary<string, object> args, Dictionary<string, object> response);
}
