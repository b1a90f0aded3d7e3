/*
 * Lays out a bridge of rows, each holding a left and a right glass pane, exactly one of them
 * strong and chosen at random. Rows are kept in a dictionary keyed by global row number, starting
 * at firstGlobalRowIndex, and are only ever added in whole sections of sectionRowCount rows.
 * PlayerReachedRow grows the bridge until sectionsAhead sections lie past the given row. Start
 * builds the first sections, Regenerate destroys everything and rebuilds with fresh random
 * choices, TryGetTile finds a pane by row and side, and HighlightControlSwapSection recolours one
 * section.
 */
using System.Collections.Generic;
using UnityEngine;

public class BridgeGenerator : MonoBehaviour
{
    [SerializeField] private int firstGlobalRowIndex = 10;
    [SerializeField] private int sectionRowCount = 5;
    [SerializeField] private int sectionsAhead = 2;
    [SerializeField] private float rowSpacing = 2f;
    [SerializeField] private float paneOffset = 1f;
    [SerializeField] private Vector3 paneScale = new Vector3(1.5f, 0.1f, 1.5f);
    [SerializeField] private Color highlightColor = new Color(1f, 0.5f, 0f);

    /// <summary>
    /// Keys stay contiguous from firstGlobalRowIndex, because BuildRow is only called with
    /// firstGlobalRowIndex + rows.Count, so the count doubles as the next row to build; index 0 is
    /// left and 1 is right.
    /// </summary>
    private readonly Dictionary<int, GlassCheck[]> rows = new Dictionary<int, GlassCheck[]>();

    public int FirstGlobalRowIndex => firstGlobalRowIndex;
    public int SectionRowCount => sectionRowCount;

    private void Start()
    {
        Regenerate();
    }

    public void Regenerate()
    {
        foreach (GlassCheck[] panes in rows.Values)
        {
            Destroy(panes[0].gameObject);
            Destroy(panes[1].gameObject);
        }

        // Must come after the panes are destroyed and before rebuilding, since the next row number
        // is derived from rows.Count; without it new rows would continue after the old ones.
        rows.Clear();
        // With the defaults, 9 + 2 × 5 = 19, so rows 10 to 19 are built: two sections.
        PlayerReachedRow(firstGlobalRowIndex - 1);
    }

    // Builds whole sections until sectionsAhead of them lie past the row; built rows stay.
    public void PlayerReachedRow(int row)
    {
        // Example with the defaults: rows 10 to 19 are built and row 11 is reached, so the limit
        // is 21; 20 ≤ 21 builds rows 20 to 24, then 25 > 21 stops. Building by whole sections can
        // overshoot the limit by up to sectionRowCount − 1 rows.
        while (firstGlobalRowIndex + rows.Count <= row + sectionsAhead * sectionRowCount)
        {
            for (int i = 0; i < sectionRowCount; i++)
            {
                BuildRow(firstGlobalRowIndex + rows.Count);
            }
        }
    }

    /// <summary>
    /// Rows never built, such as 25 in that example or any row below the first, give false and a
    /// null tile.
    /// </summary>
    public bool TryGetTile(int row, bool chooseLeft, out GlassCheck tile)
    {
        bool built = rows.TryGetValue(row, out GlassCheck[] panes);
        tile = built ? panes[chooseLeft ? 0 : 1] : null;
        return built;
    }

    // Section 0 starts at the first row.
    public void HighlightControlSwapSection(int completedSections)
    {
        // Completed section 2 with the defaults covers rows 20 to 24; rows not yet built are
        // skipped.
        int firstRow = firstGlobalRowIndex + completedSections * sectionRowCount;
        for (int row = firstRow; row < firstRow + sectionRowCount; row++)
        {
            if (rows.TryGetValue(row, out GlassCheck[] panes))
            {
                panes[0].GetComponent<Renderer>().material.color = highlightColor;
                panes[1].GetComponent<Renderer>().material.color = highlightColor;
            }
        }

        Debug.Log($"Управление поменялось: отмечена секция {completedSections}");
    }

    private void BuildRow(int row)
    {
        // Range(0, 2) gives 0 or 1, so either side is strong with even odds and the other side is
        // always weak.
        bool strongLeft = Random.Range(0, 2) == 0;
        rows[row] = new[] { BuildPane(row, -paneOffset, strongLeft), BuildPane(row, paneOffset, !strongLeft) };
    }

    private GlassCheck BuildPane(int row, float x, bool isStrong)
    {
        GameObject pane = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pane.transform.parent = transform;
        // Panes lie relative to the generator: row 10 at z 0, row 11 at z 2, at x −1 and +1.
        pane.transform.position = transform.position + new Vector3(x, 0f, (row - firstGlobalRowIndex) * rowSpacing);
        pane.transform.localScale = paneScale;
        GlassCheck glass = pane.AddComponent<GlassCheck>();
        glass.rowIndex = row;
        glass.isStrong = isStrong;
        return glass;
    }
}
