using UnityEngine;

/// <summary>
/// Это заглушка для MonoBehaviour
/// </summary>
public class EmptyComponent : MonoBehaviour
{
    
}
