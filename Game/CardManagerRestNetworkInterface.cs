using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The card manager's requests to the REST server, made through Game.NetworkRequest.
/// </summary>
public class CardManagerRestNetworkInterface : ICardManagerNetworkInterface
{
    private const string k_upgradeCardEndPoint = "api/game/upgradecard";
    private const string k_debugAddCardEndPoint = "debug/api/content/addcard";

    // As for the store purchases: these requests spend currency or change the deck.
    private const int k_maxRetries = 3;

    public CardManagerRestNetworkInterface()
    {
    }

    /// <summary>
    /// args: {cardId}. The answer holds card {cardId, level, amount} and the user with the
    /// currency left.
    /// </summary>
    public IEnumerator upgradeCard(Dictionary<string, object> args, Dictionary<string, object> response)
    {
        return Request(k_upgradeCardEndPoint, args, response);
    }

    /// <summary>
    /// args: {cardId, amount}. The answer holds the cardRecord.
    /// </summary>
    public IEnumerator debugAddCard(Dictionary<string, object> args, Dictionary<string, object> response)
    {
        return Request(k_debugAddCardEndPoint, args, response);
    }

    /// <summary>
    /// The answer's keys are copied into the caller's response; a failure leaves errorCode and
    /// errormessage in it. A request that could not be sent (not logged in) fails at once.
    /// </summary>
    private IEnumerator Request(string endPoint, Dictionary<string, object> args, Dictionary<string, object> response)
    {
        bool submitting = true;

        bool sent = Game.NetworkRequest(endPoint,
                                        args,
                                        delegate(IDictionary<string, object> executeResponse)
                                        {
                                            foreach (KeyValuePair<string, object> pair in executeResponse)
                                            {
                                                response[pair.Key] = pair.Value;
                                            }
                                            submitting = false;
                                        },
                                        delegate(int error, string errorResponse)
                                        {
                                            Debug.LogError("[CardManager] - " + endPoint + " failed: " + error + ": " + errorResponse);

                                            response["errorCode"] = error;
                                            response["errormessage"] = errorResponse;
                                            submitting = false;
                                        }, false, k_maxRetries);

        if (!sent && submitting)
        {
            response["errorCode"] = 0;
            response["errormessage"] = "Not sent";
            submitting = false;
        }

        while (submitting)
        {
            yield return null;
        }
    }
}
