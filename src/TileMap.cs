/*
 * Loads the XML map resource for a stage and turns each layer into arrays of tile indices and
 * names. The constructor always reads the map and tile sizes from the root element and stops there
 * when loadmap is false. Otherwise it first maps global tile ids to entries, only for tiles that
 * have a description node in their tileset. It then fills every layer, leaving 0 and an empty name
 * for cells whose id is not in that map. The attribute helpers turn missing or malformed values
 * into empty strings or 0 instead of throwing.
 */
using UnityEngine;
using System.Xml;

public class TileMap {
    [HideInInspector]
    public IVector2 mapSize;        ///< LEVEL tiles size
    [HideInInspector]
    public IVector2 mapTileSize;    ///< Tile size in pixels (32x32)

    public OTTileMapLayer[] layers = new OTTileMapLayer[0];

    public TileMap(int stage, bool loadmap)
    {
        System.Collections.Generic.Dictionary<int, OTTile> tileTable = new System.Collections.Generic.Dictionary<int, OTTile>();
        XmlDocument doc = new XmlDocument();
        // Clearing XmlResolver stops the parser from fetching external DTDs or entities.
        doc.XmlResolver = null;
        string path = "Map/stage_"+stage;
        TextAsset txt = (TextAsset)Resources.Load (path, typeof(TextAsset));
        doc.LoadXml(txt.text);
        
        // get size and tile size from root element (MAP)
        mapSize = new IVector2(AtI(doc.DocumentElement, "width"), AtI(doc.DocumentElement, "height"));
        mapTileSize = new IVector2(AtI(doc.DocumentElement, "tilewidth"), AtI(doc.DocumentElement, "tileheight"));

        if (!loadmap)
            return;
        
        XmlNodeList tilesetList = doc.DocumentElement.SelectNodes("tileset");
        XmlNodeList layerList = doc.DocumentElement.SelectNodes("layer");

        for (int i = 0; i < tilesetList.Count; i++)
        {
            // Tileset Info
            OTTileSet tileSet = new OTTileSet();

            XmlNode tilesetNode = tilesetList[i];
            tileSet.name = AtS(tilesetNode, "name");
            tileSet.firstGid = AtI(tilesetNode, "firstgid");
            tileSet.margin = AtI(tilesetNode, "margin");
            tileSet.spacing = AtI(tilesetNode, "spacing");
            tileSet.tileSize = new IVector2(AtI(tilesetNode, "tilewidth"), AtI(tilesetNode, "tileheight"));

            // Image info of tile set 
            XmlNode imgNode = tilesetNode.SelectSingleNode("image");
            tileSet.imageSize = new IVector2(AtI(imgNode, "width"), AtI(imgNode, "height"));

            // Calculate tiles X and Y in tile set
            tileSet.tilesXY = new Vector2(Mathf.Round((float)(tileSet.imageSize.x - tileSet.margin * 2 + tileSet.spacing) / (tileSet.tileSize.x + tileSet.spacing)),
                                          Mathf.Round((float)(tileSet.imageSize.y - tileSet.margin * 2 + tileSet.spacing) / (tileSet.tileSize.y + tileSet.spacing)));

            // tiles count
            int countTiles = (int)(tileSet.tilesXY.x * tileSet.tilesXY.y);

            int tileIndex = 0;                                                  // index item in tile set tile
            // Ids run from firstgid across the set's tiles, and only tiles with a matching tile id
            // node enter the table. Undescribed tiles therefore end up like empty cells in the
            // layers.
            for (int gid = tileSet.firstGid; gid < tileSet.firstGid + countTiles; gid++)
            {
                OTTile td = new OTTile();
                XmlNode tileNoteDesc = tilesetNode.SelectSingleNode("tile[@id='" + tileIndex + "']");
                td.index = tileIndex++;
                if (tileNoteDesc != null)
                {
                    // Read properties
                    td.name = TileProp(tileNoteDesc, "name");
                    td.gid = gid;
                    // An unnamed tile gets 'tileGUID' plus its gid as its name, for example
                    // 'tileGUID17'.
                    if (td.name == string.Empty)
                    {
                        td.name = "tileGUID" + gid;
                    }
                    // Dictionary.Add throws if two tilesets produce the same gid.
                    tileTable.Add(gid, td);
                }
            }
        }

        if (layers == null)
            layers = new OTTileMapLayer[0];

        // Resizes the layer array to the XML layer count, keeping existing entries; the loop
        // creates any missing ones.
        System.Array.Resize(ref layers, layerList.Count);

        for (int k = 0; k < layerList.Count; k++)
        {
            if (layers[k] == null)
                layers[k] = new OTTileMapLayer();

            OTTileMapLayer layerData = layers[k];
            XmlNode layer = layerList[k];

            layerData.name = AtS(layer, "name");

            layerData.layerSize = new IVector2(AtI(layer, "width"), AtI(layer, "height"));

            // tiles and names are resized to width*height and then fully reset, so cells absent
            // from a short data list stay 0 and empty.
            int tilesCount = layerData.layerSize.x * layerData.layerSize.y;
            if (layerData.tiles.Length != tilesCount)
                System.Array.Resize(ref layerData.tiles, tilesCount);

            if (layerData.names.Length != tilesCount)
                System.Array.Resize(ref layerData.names, tilesCount);

            XmlNodeList items = layer.SelectSingleNode("data").SelectNodes("tile");

            // A mismatch between item count and layer size only logs a warning; loading continues.
            if (items.Count != tilesCount)
                Debug.LogWarning("TileMap XML - Invalid number of tiles " + items.Count + " on layer " + layerData.name + ", size " +
                                 layerData.layerSize.x + " x " + layerData.layerSize.y + " , so expected " + tilesCount + " tiles.");

            for (int i = 0; i < tilesCount; i++)
            {
                layerData.tiles[i] = 0;
                layerData.names[i] = string.Empty;
            }

            // For each layer item ...
            for (int i = 0; i < items.Count; i++)
            {
                int gid = AtI(items[i], "gid");
                if (tileTable.ContainsKey(gid))
                {
                    // Stores the index inside the tileset, which equals gid - firstgid, rather
                    // than the gid itself.
                    layerData.tiles[i] = tileTable[gid].index;
                    layerData.names[i] = tileTable[gid].name;
                }
            }
        }
    }

    /// <summary>
    /// XPath 1.0 has no lower-case function, so translate maps A-Z to a-z on the attribute, making
    /// property lookups case-insensitive.
    /// </summary>
    private string XPathLower(string propName)
    {
        return "translate(@" + propName + ", 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')";
    }

    private string TileProp(XmlNode tileNode, string propName)
    {
        // Looks for a properties/property element whose name matches propName ignoring case, and
        // returns its value attribute or an empty string.
        XmlNode item = tileNode.SelectSingleNode("properties/property[" + XPathLower("name") + "='" + propName.ToLower() + "']");
        if (item != null)
        {
            return AtS(item, "value");
        }
        return string.Empty;
    }

    // Check XmlNode for attribute name, and return value, or return null
    private string AtS(XmlNode n, string attrib)
    {
        // A missing attribute, a null value, or a node without attributes (which throws and is
        // caught) each give an empty string.
        try
        {
            XmlAttribute a = n.Attributes[attrib];
            if (a != null && a.Value != null)
                return a.Value;
        }
        catch (System.Exception ex)
        {
            return string.Empty;
        }
        return string.Empty;
    }

    // XML attrib to integer
    private int AtI(XmlNode n, string attrib)
    {
        // Empty or non-numeric text makes Convert.ToInt32 throw, and that maps to 0, so a missing
        // margin or spacing reads as 0.
        try
        {
            return System.Convert.ToInt32(AtS(n, attrib));
        }
        catch (System.Exception ex)
        {
            return 0;
        }
    }

    /// <summary>
    /// Linear, case-sensitive search by name; a node without a name attribute throws inside the
    /// loop and is skipped.
    /// </summary>
    private bool HasProp(XmlNodeList props, string propName)
    {
        for (int j = 0; j < props.Count; j++)
        {
            try
            {
                if (props[j].Attributes["name"].Value == propName)
                    return true;
            }
            catch (System.Exception)
            {
            }
        }
        return false;
    }

    // Return string value from property list. Search property by name
    private string GetPropS(XmlNodeList props, string propName)
    {
        for (int j = 0; j < props.Count; j++)
        {
            try
            {
                if (props[j].Attributes["name"].Value == propName)
                    return props[j].Attributes["value"].Value;
            }
            catch (System.Exception)
            {
            }
        }

        return string.Empty;
    }

    // Return integer value from property list. Search property by name
    private int GetPropI(XmlNodeList props, string propName)
    {
        // Unlike AtI, a value that is present but non-numeric throws here rather than giving 0.
        string value = GetPropS(props, propName);
        if (value != string.Empty)
            return System.Convert.ToInt32(value);
        else
            return 0;
    }
}
