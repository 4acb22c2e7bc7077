/*
 * Moves this object to the main camera's position every frame, optionally offset by the world
 * position it had at Start.
 */
using System;
using UnityEngine;

[Serializable]
public class followCam : MonoBehaviour
{
    public bool addLocalPos;
    private Transform tf;
    private Vector3 localPos;
    public virtual void Start()
    {
        tf = this.transform;
        // The offset is the world position, not localPosition, so a parent's transform does not
        // affect it.
        localPos = this.transform.position;
    }
    
    public virtual void Update()
    {
        if (addLocalPos)
            tf.position = Camera.main.transform.position + localPos;
        else
            tf.position = Camera.main.transform.position;
    }
    
    public virtual void Main()
    {
    }
}
