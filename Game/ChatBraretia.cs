using UnityEngine;

/// <summary>The room chat's component on the "Photon" object; nothing calls into it.</summary>
public class ChatBraretia : MonoBehaviour
{
}
