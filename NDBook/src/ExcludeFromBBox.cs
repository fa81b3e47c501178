/*
 * Empty marker component: BoundsEvaluator skips every renderer whose GameObject carries it.
 */
using UnityEngine;

public class ExcludeFromBBox : MonoBehaviour
{
}
