/*
 * Exposes a static RequestReview entry point that callers invoke without an instance.
 */
using UnityEngine;

public class NativeReviewRequest
{
    static public void RequestReview()
    {
    }
}
