/*
 * Declares the match clock and the position adjustments that player movement and prediction code
 * call.
 */
using UnityEngine;

namespace Streetball {
  public interface IMatchManager {

    float CurrentTime();

    Vector3 MakeSureInside(Vector3 position3d, bool inside3pt, bool outside3pt);

    Vector3 MakeSureInside(Vector3 position3d);
  }

}
