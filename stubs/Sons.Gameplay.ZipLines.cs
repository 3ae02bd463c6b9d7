// Stand-in for the game's ziplines, which are not rebuilt here: a hook that pulls its rider
// toward the line's end, and the line that sends a held item on a hook of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TheForest.Utils;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Sons.Gameplay.ZipLines;

public class ZiplineHook : MonoBehaviour
{
    // The game's values: 15 m/s top speed; a pull of 150 × fixedDeltaTime = 3 m/s² per second.
    public float _maxVelocity = 15f;
    public float _accelerationForce = 150f;
    public bool _riderIsAPlayer;
    public float _playerEvacuationDistanceToDestination = 3f;
    public float _itemEvacuationDistanceToDestination = 1f;
    public float _itemGroundClearance = 0.45f;
    public float _itemCollisionRadius = 0.5f;
    public Transform _hookTarget = null!;
    public List<Collider> _riderColliders = null!;

    /// <summary>The line's end; null on another player's ride copied over the network.</summary>
    public Transform? DestinationAnchor;

    private float _speed;
    private Vector3 _velocity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize(Transform rider, bool riderIsAPlayer)
    {
        _hookTarget = rider;
        _riderIsAPlayer = riderIsAPlayer;
        _riderColliders = rider.gameObject.GetComponentsInChildren<Collider>(true).ToList();
    }

    public Vector3 GetVelocity() => _velocity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
        if (DestinationAnchor == null) return;
        _speed = Math.Min(_maxVelocity, _speed + _accelerationForce * Time.fixedDeltaTime * Time.deltaTime);
        var toEnd = DestinationAnchor.position - transform.position;
        _velocity = toEnd * (_speed / toEnd.magnitude);
        transform.position += _velocity * Time.deltaTime;
        _hookTarget.position = transform.position;
        // Within the evacuation distance the rider is let go and the hook goes.
        if (Vector3.Distance(transform.position, DestinationAnchor.position) <=
            (_riderIsAPlayer ? _playerEvacuationDistanceToDestination : _itemEvacuationDistanceToDestination))
            Destroy(gameObject);
    }
}

public class ZipLineController : MonoBehaviour
{
    public ZiplineHook _ziplineHookAsset = null!;
    public Transform _destinationAnchor = null!;

    /// <summary>Use on the line: one held item leaves the hands on a new hook, toward the line's end.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnActivateZipLine(InputAction.CallbackContext context)
    {
        var held = LocalPlayer.Inventory?.HeldOnlyItemController;
        if (held == null || held._heldCount <= 0) return;
        held._heldCount--;
        var item = new GameObject($"Item {held._heldItemId}");
        item.AddComponent<Collider>();
        var hook = Instantiate(_ziplineHookAsset);
        hook.transform.position = item.transform.position = transform.position;
        hook.DestinationAnchor = _destinationAnchor;
        hook.Initialize(item.transform, false);
    }
}
