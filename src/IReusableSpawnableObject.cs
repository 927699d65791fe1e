using UnityEngine;

public interface IReusableSpawnableObject
{
    /// <summary>
    /// A MonoBehaviour satisfies this through its inherited gameObject, so implementers need no
    /// extra member.
    /// </summary>
    GameObject gameObject { get; }    // Unity объект, содержащий обрабатываемый файл

    void Init();
    void ReInit();
}
