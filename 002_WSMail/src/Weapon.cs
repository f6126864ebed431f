/*
 * Fires a weapon either as a projectile that travels along a curved iTween path or as an instant
 * hit placed at the target. Both paths end in onWeaponFinished, which invokes the stored callback.
 * For projectiles it then plays the hit sound and effect, detaches trails and deactivates the
 * object.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{
    public delegate void WeaponEventDelegate();
    private WeaponEventDelegate onAttackDone;
    [SerializeField]
    private float _projectileSpeed = 3.0f;
    [SerializeField]
    private float _projectileHeightGain = 0.3f;
    [SerializeField]
    bool _projectile;
    [SerializeField]
    string _launchSFX;
    [SerializeField]
    string _projectileHitSFX;
    [SerializeField]
    ParticleSystem _projectileHitEffect;
    [SerializeField]
    TrailRenderer[] _projectileTrails;
    private Transform _targetTransform;

    public void fireWeapon(WeaponEventDelegate callback, Transform launch_transform, Transform target_transform)
    {
        // Each fire overwrites the stored callback and target, so only the latest call is
        // notified.
        onAttackDone = callback;
        _targetTransform = target_transform;

        if (_launchSFX != string.Empty)
            AudioController.Play(_launchSFX);

        if (_projectile)
        {
            transform.position = launch_transform.position;
            transform.rotation = launch_transform.rotation;
            Vector3[] path = new Vector3[3];
            float dist = Vector3.Distance(transform.position, _targetTransform.position);
            path[0] = transform.position;
            // The control point lies dist / 2.3 along the straight line and is raised by
            // _projectileHeightGain. At a distance of 10 it sits 4.35 units toward the target and
            // 0.3 units higher.
            path[1] = Vector3.MoveTowards(transform.position, _targetTransform.position, dist / 2.3f);
            path[1].y += _projectileHeightGain;
            path[2] = _targetTransform.position;
            // iTween calls onWeaponFinished by name on this GameObject when the linear move
            // completes.
            iTween.MoveTo(gameObject, iTween.Hash("speed", _projectileSpeed, "orienttopath", true, "looktime", 0.0f, "path", path, "easetype", "linear", "oncomplete", "onWeaponFinished", "oncompletetarget", gameObject));
        }
        else
        {
            // Instant hits detach from the parent, snap to the target and finish in the same call.
            // They play no hit effects and the object stays active.
            transform.parent = null;
            transform.position = _targetTransform.position;
            transform.rotation = Quaternion.identity;
            this.onWeaponFinished();
        }
    }

    private void onWeaponFinished()
    {
        // callback in to DestructibleObject
        if (onAttackDone != null)
            onAttackDone();

        if (_projectile)
        {
            if (_projectileHitSFX != string.Empty)
                AudioController.Play(_projectileHitSFX);

            if (_projectileHitEffect != null)
            {
                // The effect and trails are unparented so they keep showing after this GameObject
                // is deactivated below.
                _projectileHitEffect.transform.parent = null;
                _projectileHitEffect.transform.position = transform.position;
                _projectileHitEffect.transform.rotation = Quaternion.identity;
                _projectileHitEffect.Play();
            }

            if (_projectileTrails.Length > 0)
            {
                for (int i = 0; i < _projectileTrails.Length; ++i)
                {
                    if (_projectileTrails[i] != null)
                        _projectileTrails[i].transform.parent = null;
                }
            }

            this.gameObject.SetActive(false);
        }
    }
}
