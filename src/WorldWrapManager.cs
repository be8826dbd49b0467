/*
 * Defines a rectangular play area and either wraps positions across its edges or clamps them
 * inside it, with a single instance reachable through Instance. On Awake the size and centre can
 * first be taken from a background sprite's bounds, then the visual wrap flag is cleared if
 * position wrapping is off, then four solid wall colliders are built from those bounds when
 * wrapping is off. Movers can call WrapPosition to keep a point in the world and GetWrappedDelta
 * for the shortest offset between two points, which crosses an edge when wrapping is on.
 */
using UnityEngine;

public class WorldWrapManager : MonoBehaviour
{
    public static WorldWrapManager Instance { get; private set; }

    [Header("World Size")]
    public Vector2 worldSize = new Vector2(172.80f, 97.20f);
    public Vector2 worldCenter = Vector2.zero;

    [Tooltip("When OFF, positions are clamped inside the world instead of wrapping.")]
    [SerializeField] private bool enablePositionWrap = false;

    [Header("Boundary Colliders")]
    [SerializeField] private bool generateBoundaryColliders = true;
    [SerializeField] private float boundaryThickness = 2f;

    [Header("Background Sync")]
    [SerializeField] private bool useBackgroundRendererSize = true;
    [SerializeField] private bool updateWorldCenterFromBackground = true;
    [SerializeField] private SpriteRenderer backgroundRenderer;

    /// <summary>
    /// Read each frame by WrapSpriteGhosts, and forced to false whenever position wrapping is off.
    /// </summary>
    public bool useSeamlessVisualWrap = false;

    public bool EnablePositionWrap => enablePositionWrap;

    private void Awake()
    {
        // A later duplicate removes its whole GameObject and returns early, so it never overwrites
        // Instance or builds a second set of walls.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Bounds must be refreshed before the walls are built, because the walls are placed from
        // worldSize and worldCenter.
        RefreshWorldBoundsFromBackground();
        SyncVisualWrapWithPositionWrap();
        RebuildBoundaryColliders();
    }

    /// <summary>
    /// Runs on inspector edits; it updates bounds and the flag, but walls are only rebuilt in
    /// Awake.
    /// </summary>
    private void OnValidate()
    {
        RefreshWorldBoundsFromBackground();
        SyncVisualWrapWithPositionWrap();
    }

    public Vector2 WrapPosition(Vector2 position)
    {
        if (!enablePositionWrap)
            return ClampPosition(position);

        float halfW = worldSize.x * 0.5f;
        float halfH = worldSize.y * 0.5f;

        float minX = worldCenter.x - halfW;
        float minY = worldCenter.y - halfH;

        // Example: world 172.8 wide centred at 0 gives minX -86.4, so x = 90 wraps to -82.8.
        position.x = WrapAxis(position.x, minX, worldSize.x);
        position.y = WrapAxis(position.y, minY, worldSize.y);

        return position;
    }

    public Vector3 WrapPosition(Vector3 position)
    {
        // The z value is kept, so depth ordering is not changed by wrapping.
        Vector2 wrapped2D = WrapPosition((Vector2)position);
        return new Vector3(wrapped2D.x, wrapped2D.y, position.z);
    }

    public Vector2 GetWrappedDelta(Vector2 from, Vector2 to)
    {
        // The delta is raw when clamping, since then no edge links to its opposite.
        Vector2 delta = to - from;

        if (!enablePositionWrap)
            return delta;

        float halfW = worldSize.x * 0.5f;
        float halfH = worldSize.y * 0.5f;

        // A single correction per axis is enough when both points lie inside the world, because
        // their difference is then under one world size; for example, width 172.8 gives halfW
        // 86.4, so going from x -80 to 80 gives 160, which becomes -12.8 across the edge.
        if (delta.x > halfW) delta.x -= worldSize.x;
        else if (delta.x < -halfW) delta.x += worldSize.x;

        if (delta.y > halfH) delta.y -= worldSize.y;
        else if (delta.y < -halfH) delta.y += worldSize.y;

        return delta;
    }

    public Vector2 ClampPosition(Vector2 position)
    {
        // A zero or negative size leaves the position unchanged instead of clamping to a
        // degenerate box.
        if (worldSize.x <= 0f || worldSize.y <= 0f)
            return position;

        Vector2 halfSize = worldSize * 0.5f;
        float minX = worldCenter.x - halfSize.x;
        float maxX = worldCenter.x + halfSize.x;
        float minY = worldCenter.y - halfSize.y;
        float maxY = worldCenter.y + halfSize.y;

        position.x = Mathf.Clamp(position.x, minX, maxX);
        position.y = Mathf.Clamp(position.y, minY, maxY);

        return position;
    }

    private float WrapAxis(float value, float minValue, float size)
    {
        if (size <= 0f) return value;
        // Mathf.Repeat returns a value in [0, size), so the result lies in [min, min + size) and a
        // point exactly on the far edge maps to the near edge.
        return Mathf.Repeat(value - minValue, size) + minValue;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(worldCenter, worldSize);
    }

    private void RefreshWorldBoundsFromBackground()
    {
        if (!useBackgroundRendererSize)
            return;

        SpriteRenderer resolvedBackground = ResolveBackgroundRenderer();
        if (resolvedBackground == null)
            return;

        Bounds bounds = resolvedBackground.bounds;
        // Empty bounds are ignored, so the inspector values stay in use.
        if (bounds.size.x <= 0f || bounds.size.y <= 0f)
            return;

        worldSize = new Vector2(bounds.size.x, bounds.size.y);

        if (updateWorldCenterFromBackground)
            worldCenter = bounds.center;
    }

    private SpriteRenderer ResolveBackgroundRenderer()
    {
        if (backgroundRenderer != null)
            return backgroundRenderer;

        // When no renderer is assigned, an object named "Background" is looked up, and the result
        // is stored in the field so later calls skip the search.
        GameObject backgroundObject = GameObject.Find("Background");
        if (backgroundObject == null)
            return null;

        backgroundRenderer = backgroundObject.GetComponent<SpriteRenderer>();
        return backgroundRenderer;
    }

    private void SyncVisualWrapWithPositionWrap()
    {
        if (!enablePositionWrap)
            useSeamlessVisualWrap = false;
    }

    private void RebuildBoundaryColliders()
    {
        // Old walls are removed first so rebuilding never stacks duplicates; this runs even when
        // walls are then not generated.
        ClearBoundaryColliders();

        if (!generateBoundaryColliders || enablePositionWrap)
            return;

        if (worldSize.x <= 0f || worldSize.y <= 0f)
            return;

        // The thickness is kept at 0.1 or more so walls never collapse to zero width.
        float thickness = Mathf.Max(0.1f, boundaryThickness);
        Vector2 halfSize = worldSize * 0.5f;
        float minX = worldCenter.x - halfSize.x;
        float maxX = worldCenter.x + halfSize.x;
        float minY = worldCenter.y - halfSize.y;
        float maxY = worldCenter.y + halfSize.y;

        // The walls are lengthened by one thickness at each end so the corners are closed; for
        // example, a 172.8 by 97.2 world with thickness 2 puts the left wall at x -87.4, 2 wide
        // and 101.2 tall, with its inner face on the edge at -86.4.
        float wallHeight = worldSize.y + thickness * 2f;
        float wallWidth = worldSize.x + thickness * 2f;

        CreateBoundaryCollider("Boundary_Left", new Vector2(minX - thickness * 0.5f, worldCenter.y), new Vector2(thickness, wallHeight));
        CreateBoundaryCollider("Boundary_Right", new Vector2(maxX + thickness * 0.5f, worldCenter.y), new Vector2(thickness, wallHeight));
        CreateBoundaryCollider("Boundary_Bottom", new Vector2(worldCenter.x, minY - thickness * 0.5f), new Vector2(wallWidth, thickness));
        CreateBoundaryCollider("Boundary_Top", new Vector2(worldCenter.x, maxY + thickness * 0.5f), new Vector2(wallWidth, thickness));
    }

    private void ClearBoundaryColliders()
    {
        // Counting down keeps indices valid while children are destroyed, and only children whose
        // names start with the Boundary_ prefix are removed.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child.name.StartsWith("Boundary_"))
                Destroy(child.gameObject);
        }
    }

    private void CreateBoundaryCollider(string objectName, Vector2 position, Vector2 size)
    {
        GameObject boundary = new GameObject(objectName);
        boundary.transform.SetParent(transform, true);
        boundary.transform.position = position;

        BoxCollider2D collider = boundary.AddComponent<BoxCollider2D>();
        collider.size = size;
        collider.isTrigger = false;
    }
}
