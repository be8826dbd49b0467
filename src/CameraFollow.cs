using UnityEngine;

/// <summary>
/// Keeps the camera over the player on x and y while its own z (depth) stays as placed, and adds
/// a short shake on request.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    public Transform target;

    private float shakeTimeRemaining;
    private float shakeStrength;
    private Vector3 appliedShakeOffset;

    private void LateUpdate()
    {
        FindTargetIfMissing();

        // The last frame's shake is taken off first, so offsets never add up when there is no
        // target to snap back to.
        Vector3 basePosition = transform.position - appliedShakeOffset;
        if (target != null)
        {
            basePosition = new Vector3(target.position.x, target.position.y, basePosition.z);
        }

        appliedShakeOffset = Vector3.zero;
        if (shakeTimeRemaining > 0f)
        {
            // Unscaled, so the shake runs its real length during a hit stop or a pause.
            shakeTimeRemaining -= Time.unscaledDeltaTime;
            if (shakeTimeRemaining > 0f)
            {
                Vector2 offset = Random.insideUnitCircle * shakeStrength;
                appliedShakeOffset = new Vector3(offset.x, offset.y, 0f);
            }
            else
            {
                shakeStrength = 0f;
            }
        }

        transform.position = basePosition + appliedShakeOffset;
    }

    /// <summary>
    /// A shake that starts during another keeps the longer time left and the stronger strength.
    /// </summary>
    public void Shake(float duration, float strength)
    {
        if (duration <= 0f || strength <= 0f)
        {
            return;
        }

        if (shakeTimeRemaining > 0f)
        {
            shakeTimeRemaining = Mathf.Max(shakeTimeRemaining, duration);
            shakeStrength = Mathf.Max(shakeStrength, strength);
            return;
        }

        shakeTimeRemaining = duration;
        shakeStrength = strength;
    }

    private void FindTargetIfMissing()
    {
        if (target != null)
        {
            return;
        }

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            target = player.transform;
        }
    }
}
