/*
 * Parses a leaderboard JSON document into rows of named, typed values and shows them as cloned UI
 * rows. Start parses the constant, accessData walks objects until it meets an array, and each
 * array element becomes a GameLeaderboardRow. Each row's fields, including those nested in the
 * valuemetadata string, are flattened into one ordered item list. Start then logs the table and
 * instantiates one UI row per data row. Update rewrites each UI row's text fields every frame and
 * relies on rowsUI and listOfRows sharing the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Untyped base that lets values of different types share one row list; subclasses override
/// ItemString and ItemType.
/// </summary>
public class GameLeaderboardRowItemBase {
    public string itemName;

    public GameLeaderboardRowItemBase() {
    }

    public virtual string ItemString {
        get { return "<<needs implementing>>"; }
    }

    public virtual string ItemType {
        get { return "<<needs implementing>>"; }
    }
}



/// <summary>
/// Stores one typed value, and ItemString uses that value's ToString, so a float 2001 is shown as
/// 2001; both properties call through item.
/// </summary>
public class GameLeaderboardRowItem<T> : GameLeaderboardRowItemBase {
    public T item;

    public GameLeaderboardRowItem(T val) {
        item = val;
    }

    public override string ItemString {
        get { return item.ToString(); }
    }

    public override string ItemType {
        get { return item.GetType().ToString(); }
    }
}

public class GameLeaderboardRow {
    //an ordered collection of items
    public List<GameLeaderboardRowItemBase> listOfItems;

    public GameLeaderboardRow() {
        listOfItems = new List<GameLeaderboardRowItemBase>();
    }

    /// <summary>
    /// Appends rather than replaces, so adding a name twice keeps both items; insertion order is
    /// the column order DisplayLeaderboardData prints.
    /// </summary>
    public GameLeaderboardRowItemBase AddNewItem<T>(string Name, T val) {
        var newItem = new GameLeaderboardRowItem<T>(val);
        newItem.itemName = Name;
        listOfItems.Add(newItem);
        return newItem;
    }

    /// <summary>
    /// Linear search that returns the first item with the name, so with duplicates the earliest
    /// wins; an absent name yields a dash, which the UI text then shows.
    /// </summary>
    public string GetRowItemValue(string rowItemName) {
        foreach (var item in listOfItems) {
            if (item.itemName == rowItemName) {
                return item.ItemString;
            }
        }
        return "-";
    }
};

public class GameLeaderboardInfo {
    public string leaderboardName;

    public List<GameLeaderboardRow> listOfRows;

    public GameLeaderboardInfo(string Name) {
        leaderboardName = Name;
        listOfRows = new List<GameLeaderboardRow>();
    }

    public GameLeaderboardRow AddNewRow() {
        GameLeaderboardRow newRow = new GameLeaderboardRow();
        listOfRows.Add(newRow);
        return newRow;
    }
}

public class GameLeaderboard : MonoBehaviour {
    private GameLeaderboardInfo leaderboard;
    private List<GameObject> rowsUI;
    public GameObject leaderboardRowLayout;


    private const string JSONLeaderboard = "{\"pagingInfo\":null,\"leaderboardInfo\":{\"totalCount\":2,\"columnDefinition\":{\"statName\":\"BestTrackScore\",\"type\":\"Integer\"}},\"userList\":[{\"gamertag\":\"Sample Player 1\",\"xuid\":\"1000000000000001\",\"percentile\":0.5,\"rank\":1,\"globalrank\":1,\"value\":\"65542\",\"valuemetadata\":\"{\\\"TrackID\\\":2,\\\"BonusClaimed\\\":2001,\\\"BonusMissed\\\":101}\"},{\"gamertag\":\"Sample Player 2\",\"xuid\":\"1000000000000002\",\"percentile\":0.0001,\"rank\":2,\"globalrank\":2,\"value\":\"65539\",\"valuemetadata\":\"{\\\"TrackID\\\":2,\\\"BonusClaimed\\\":2001,\\\"BonusMissed\\\":101}\"}]}";

    /// <summary>
    /// Each call starts a fresh GameLeaderboardInfo, so if accessData meets more than one array,
    /// only the last array's rows survive.
    /// </summary>
    private void ProcessUserList(JSONObject obj) {
        leaderboard = new GameLeaderboardInfo("Best Score");
        foreach (JSONObject item in obj.list) {
            ProcessUserObject(item);
        }
    }

    private void HandleRowMetaData(GameLeaderboardRow theRow, string metaData) {
        // {\"TrackID\":2,\"BonusClaimed\":2001,\"BonusMissed\":101}
        string curString = metaData.Replace("\\\"", "\"");


        JSONObject rowJSON = new JSONObject(curString, -2/*maxdepth*/);
        // Metadata fields go into the same row as the user fields, so keys like BonusClaimed sit
        // beside gamertag and rank; only string and number values are kept.
        if (rowJSON.type == JSONObject.Type.OBJECT) {
            for (int i = 0; i < rowJSON.list.Count; i++) {
                string key = (string)rowJSON.keys[i];
                JSONObject data = (JSONObject)rowJSON.list[i];


                switch (data.type) {
                    case JSONObject.Type.STRING:
                        theRow.AddNewItem<string>(key, data.str);
                        break;
                    case JSONObject.Type.NUMBER:
                        theRow.AddNewItem<float>(key, data.n);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Maps each field by JSON type: strings stay strings, numbers become floats, booleans stay
    /// bools and null becomes integer 0, while nested objects and arrays are dropped. A number
    /// written as a JSON string, such as value, is therefore stored as text.
    /// </summary>
    private void ProcessUserObject(JSONObject obj) {
        GameLeaderboardRow newRow = leaderboard.AddNewRow();
        for (int i = 0; i < obj.list.Count; i++) {
            string key = (string)obj.keys[i];
            JSONObject data = (JSONObject)obj.list[i];

            switch (data.type) {
                case JSONObject.Type.STRING:
                    // valuemetadata is not stored itself; its contents are unpacked into this row
                    // instead.
                    if (key == "valuemetadata") {
                        HandleRowMetaData(newRow, data.str);
                    } else {
                        newRow.AddNewItem<string>(key, data.str);
                    }
                    break;
                case JSONObject.Type.NUMBER:
                    newRow.AddNewItem<float>(key, data.n);
                    break;
                case JSONObject.Type.BOOL:
                    newRow.AddNewItem<bool>(key, data.b);
                    break;
                case JSONObject.Type.NULL:
                    newRow.AddNewItem<int>(key, 0);
                    break;
            }
        }
    }

    /// <summary>
    /// Recurses through object members and hands any array it reaches to ProcessUserList; scalar
    /// members and arrays inside arrays are not explored, so for the constant only userList
    /// supplies rows.
    /// </summary>
    private void accessData(JSONObject obj) {
        switch (obj.type) {
            case JSONObject.Type.OBJECT:
                for (int i = 0; i < obj.list.Count; i++) {
                    JSONObject j = (JSONObject)obj.list[i];
                    accessData(j);
                }
                break;
            case JSONObject.Type.ARRAY:
                ProcessUserList(obj);
                break;

        }
    }

    private void DisplayLeaderboardData() {
        Debug.Log("Leaderboard name:  " + leaderboard.leaderboardName);
        if (leaderboard.listOfRows != null) {

            Debug.Log(" has " + leaderboard.listOfRows.Count + " entries");

            // Column names are taken only from the first row that has items, so later rows with
            // different or reordered keys will not line up under them.
            bool displayedColumns = false;
            foreach (GameLeaderboardRow row in leaderboard.listOfRows) {
                if (row.listOfItems != null) {
                    if (!displayedColumns) {
                        string columnString = " ";
                        foreach (GameLeaderboardRowItemBase item in row.listOfItems) {
                            columnString += "  -  " + item.itemName;
                        }
                        Debug.Log(columnString);
                        displayedColumns = true;
                    }

                    string itemString = " ";
                    foreach (GameLeaderboardRowItemBase item in row.listOfItems) {
                        itemString += "  -  " + item.ItemString;
                    }
                    Debug.Log(itemString);
                }
            }
        }
    }


    void Start() {
        Debug.Log(JSONLeaderboard);
        JSONObject dataJson = new JSONObject(JSONLeaderboard, -2/*maxdepth*/);
        accessData(dataJson);

        // leaderboard stays null when no array was found, and then no UI rows are built and Update
        // does nothing.
        if (leaderboard != null) {
            DisplayLeaderboardData();

            //create the rows in the UI
            Transform layoutGroup = leaderboardRowLayout.transform.parent;
            RectTransform sampleRow = leaderboardRowLayout.transform as RectTransform;
            RectTransform curTransform; //just temp

            // Each clone is shifted 180 units down from the one before, starting 300 above the
            // template: row 0 at +300, row 1 at +120, row 2 at -60.
            Vector2 curOffset = new Vector2(0.0f, 300.0f);
            Vector2 changeInOffset = new Vector2(0.0f, -180.0f);

            rowsUI = new List<GameObject>();
            foreach (GameLeaderboardRow row in leaderboard.listOfRows) {
                GameObject newRowGameObject = GameObject.Instantiate(leaderboardRowLayout);
                curTransform = newRowGameObject.transform as RectTransform;
                // Clones go under the template's parent and copy its anchors and position before
                // the offset is applied, so they share its layout.
                curTransform.parent = layoutGroup;
                curTransform.anchoredPosition = sampleRow.anchoredPosition;
                curTransform.anchorMax = sampleRow.anchorMax;
                curTransform.anchorMin = sampleRow.anchorMin;
                curTransform.position = sampleRow.position;
                curTransform.offsetMin = sampleRow.offsetMin + curOffset;
                curTransform.offsetMax = sampleRow.offsetMax + curOffset;

                curOffset += changeInOffset;

                // Clones are activated explicitly, so the template can stay inactive without
                // hiding them.
                newRowGameObject.SetActive(true);

                // Index i in rowsUI matches index i in listOfRows, and Update pairs them by that
                // index.
                rowsUI.Add(newRowGameObject);
            }
        }


    }

    /// <summary>
    /// Checks only direct children whose name matches textObjectName; each matching child that has
    /// a Text component gets the value, so several matches all update.
    /// </summary>
    private void UpdateTextFieldWithData(GameObject row, GameLeaderboardRow rowData, string textObjectName, string dataItemName) {
        for (int i = 0; i < row.transform.childCount; i++) {
            Transform child = row.transform.GetChild(i);
            if (child.name == textObjectName) {
                //this is the display information
                Text curTextObject = child.GetComponent<Text>();
                if (curTextObject) {
                    curTextObject.text = rowData.GetRowItemValue(dataItemName);
                }
            }
        }
    }

    /// <summary>
    /// Maps UI child names to row item names; Collected and Missed read keys that came from the
    /// unpacked metadata.
    /// </summary>
    private void UpdateRowUI(GameObject row, GameLeaderboardRow rowData) {
        UpdateTextFieldWithData(row, rowData, "GamerTag", "gamertag");
        UpdateTextFieldWithData(row, rowData, "Score", "value");
        UpdateTextFieldWithData(row, rowData, "Rank", "rank");
        UpdateTextFieldWithData(row, rowData, "Collected", "BonusClaimed");
        UpdateTextFieldWithData(row, rowData, "Missed", "BonusMissed");
    }

    /// <summary>
    /// Rewrites every row's text each frame from the parsed data.
    /// </summary>
    void Update() {
        if (leaderboard != null) {
            for (int i = 0; i < leaderboard.listOfRows.Count; i++) {
                UpdateRowUI(rowsUI[i],leaderboard.listOfRows[i]);
            }
        }
    }

}
