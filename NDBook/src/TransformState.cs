/*
 * Serializable snapshot of position, rotation and scale, filled from a Transform's world values or
 * a TRS matrix and turned back into a matrix on demand.
 */
using UnityEngine;

[System.Serializable]
public class TransformState
{
  public TransformState() {}

  public TransformState(Transform tm)
  {
    transform = tm;
  }

  public TransformState(Matrix4x4 m)
  {
    matrix = m;
  }

  public Vector3 position = Vector3.zero;
  public Quaternion rotation = Quaternion.identity;
  public Vector3 scale = Vector3.one;

  public Transform transform
  {
    set
    {
      position = value.position;
      rotation = value.rotation;
      scale    = value.lossyScale;
    }
  }

  public Matrix4x4 matrix
  {
    get
    {
      return Matrix4x4.TRS(position, rotation, scale);
    }
    // Each column's length gives that axis's scale, the normalized z and y columns give the look
    // rotation, and column 3 gives the position.
    set
    {
      Vector3 v3Column = value.GetColumn(2);
      scale[2] = v3Column.magnitude;

      v3Column.Normalize();

      Vector3 v2Column = value.GetColumn(1);
      scale[1] = v2Column.magnitude;
      v2Column.Normalize();

      Vector3 v1Column = value.GetColumn(0);
      scale[0] = v1Column.magnitude;

      rotation.SetLookRotation(v3Column, v2Column);
      position = value.GetColumn(3);
    }
  }
}
