/*
 * Moves background sprite layers by a per-layer fraction of the camera position to create
 * parallax. When the camera travels more than one sprite length past a layer's anchor, the anchor
 * shifts by that length so the layer keeps covering the view. Init must run before FixedTick: it
 * stores the camera and records each layer's starting position and its sprite's world-space size.
 */
using UnityEngine;

public class ParallaxEffect : MonoBehaviour
{
    [SerializeField] private ParallaxLayer[] _backgroundLayers = null;
    private Vector2[] _startPositions = null;
    private Vector2[] _backgroundLenghts = null;

    private Transform _camera = null;

    public void Init(Transform camera)
    {
        _camera = camera;
        _startPositions = new Vector2[_backgroundLayers.Length];
        _backgroundLenghts = new Vector2[_backgroundLayers.Length];

        for (int i = 0; i < _backgroundLayers.Length; i++)
        {
            _startPositions[i] = _backgroundLayers[i].layer.position;
            _backgroundLenghts[i] = _backgroundLayers[i].layer.GetComponent<SpriteRenderer>().bounds.size;
        }
    }

    public void FixedTick()
    {
        Vector2 distance;
        Vector2 cameraDistance;

        for (int i = 0; i < _backgroundLayers.Length; i++)
        {
            var layer = _backgroundLayers[i];

            // cameraDistance is the share of camera movement the layer does not follow. With
            // parallaxAmount 0.25 and camera x at 40, the layer moves 10 and cameraDistance.x is
            // 30.
            cameraDistance = _camera.position * (1 - layer.parallaxAmount);
            distance = _camera.position * layer.parallaxAmount;

            layer.layer.position = new Vector3(_startPositions[i].x + distance.x, _startPositions[i].y + distance.y, layer.layer.position.z);

            // For a sprite width of 20 and an anchor x of 0, a cameraDistance.x of 30 exceeds 20,
            // so the anchor moves to 20. The jump takes effect on the next tick.
            if (cameraDistance.x > _startPositions[i].x + _backgroundLenghts[i].x)
                _startPositions[i].x += _backgroundLenghts[i].x;
            else if (cameraDistance.x < _startPositions[i].x - _backgroundLenghts[i].x)
                _startPositions[i].x -= _backgroundLenghts[i].x;

            if (cameraDistance.y > _startPositions[i].y + _backgroundLenghts[i].y)
                _startPositions[i].y += _backgroundLenghts[i].y;
            else if (cameraDistance.y < _startPositions[i].y - _backgroundLenghts[i].y)
                _startPositions[i].y -= _backgroundLenghts[i].y;
        }
    }

    [System.Serializable]
    public class ParallaxLayer
    {
        public Transform layer;
        /// <summary>
        /// At 0 the layer stays at its anchor; at 1 it moves with the camera by the full camera
        /// position.
        /// </summary>
        [Range(0f, 1f)] public float parallaxAmount;
    }
}
