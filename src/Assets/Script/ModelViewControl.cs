/*
 * A component holding a modelParent reference with no behaviour; BuildView finds it with
 * FindObjectOfType.
 */
using UnityEngine;

public class ModelViewControl : MonoBehaviour
{
    public GameObject modelParent;
}
