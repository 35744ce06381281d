/*
 * Keeps per-gate tallies for three enemy types (damage, distinct damaging units and spawn counts)
 * plus per-cannon fired-projectile counts, and writes every change straight into end-screen Text
 * labels. Awake must run before any Add call. It seeds each tally with zero under each Gate's name
 * and each Weapon's parent name, pairs the inspector Text lists with those names by index, then
 * hides the canvas. The Add methods are reached through the static Instance and look entries up by
 * name, so a name not registered in Awake throws KeyNotFoundException.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EndScreenAnalytics : MonoBehaviour {
    /// <summary>
    /// Gate name labels. Their Count decides how many gates get label mappings, and each parallel
    /// Text list below must have at least that many entries.
    /// </summary>
    public List<Text> Gates = new List<Text>();
    public List<Text> archerDamageTexts = new List<Text>();
    public List<Text> swordsmanDamageTexts = new List<Text>();
    public List<Text> ogreDamageTexts = new List<Text>();
    public List<Text> archerUnitsTexts = new List<Text>();
    public List<Text> swordsmanUnitsTexts = new List<Text>();
    public List<Text> ogreUnitsTexts = new List<Text>();
    public List<Text> archerCountTexts = new List<Text>();
    public List<Text> swordsmanCountTexts = new List<Text>();
    public List<Text> ogreCountTexts = new List<Text>();
    /// <summary>
    /// Filled in Awake from the matching list and keyed by gate name; the other eight ByGate
    /// dictionaries follow the same pattern.
    /// </summary>
    public Dictionary<string, Text> archerDamageTextByGate = new Dictionary<string, Text>();
    public Dictionary<string, Text> swordsmanDamageTextByGate = new Dictionary<string, Text>();
    public Dictionary<string, Text> ogreDamageTextByGate = new Dictionary<string, Text>();
    public Dictionary<string, Text> archerUnitsTextByGate = new Dictionary<string, Text>();
    public Dictionary<string, Text> swordsmanUnitsTextByGate = new Dictionary<string, Text>();
    public Dictionary<string, Text> ogreUnitsTextByGate = new Dictionary<string, Text>();
    public Dictionary<string, Text> archerCountTextByGate = new Dictionary<string, Text>();
    public Dictionary<string, Text> swordsmanCountTextByGate = new Dictionary<string, Text>();
    public Dictionary<string, Text> ogreCountTextByGate = new Dictionary<string, Text>();

    /// <summary>
    /// Cannon name labels. Only the first min(Cannons.Count, number of Weapons) entries get text.
    /// </summary>
    public List<Text> Cannons = new List<Text>();
    public Dictionary<string, Text> CannonBalls = new Dictionary<string, Text>();
    public Dictionary<string, Text> HoneyFlasks = new Dictionary<string, Text>();

    public GameObject canvas;

    /// <summary>
    /// Read by the same index as Cannons, so it needs an entry for every cannon label that gets
    /// filled.
    /// </summary>
    public Text[] cannonBallsTexts;
    public Text[] honeyFlasksTexts;

    /// <summary>
    /// Assigned in Awake; if several instances exist, the last one to wake is kept.
    /// </summary>
    public static EndScreenAnalytics Instance;

    /// <summary>
    /// IDs of enemies already counted in any Units tally, shared across all types and gates. An id
    /// counts once overall, even if later hits land at another gate.
    /// </summary>
    public List<int> enemiesIDs = new List<int>();

    /// <summary>
    /// Count of distinct enemies that dealt damage, per gate name, stored as float.
    /// </summary>
    public Dictionary<string, float> archerUnits = new Dictionary<string, float>();
    public Dictionary<string, float> ogreUnits = new Dictionary<string, float>();
    public Dictionary<string, float> swordsmanUnits = new Dictionary<string, float>();

    public Dictionary<string, float> archerDamages = new Dictionary<string, float>();
    public Dictionary<string, float> ogreDamages = new Dictionary<string, float>();
    public Dictionary<string, float> swordsmanDamages = new Dictionary<string, float>();

    /// <summary>
    /// Raised once per AddEnemyUnitCount call, independent of damage.
    /// </summary>
    public Dictionary<string, float> archerCount = new Dictionary<string, float>();
    public Dictionary<string, float> ogreCount = new Dictionary<string, float>();
    public Dictionary<string, float> swordsmanCount = new Dictionary<string, float>();

    /// <summary>
    /// Keyed by the Weapon's parent object name, not by the Weapon's own name.
    /// </summary>
    public Dictionary<string, int> firedCannonBalls = new Dictionary<string, int>();
    public Dictionary<string, int> firedHoneyFlasks = new Dictionary<string, int>();

    private void Awake() {
        Instance = this;
        // Gate i of this array is paired with label i below. Two gates with the same name make
        // Dictionary.Add throw ArgumentException.
        var gates = FindObjectsOfType<Gate>();
        foreach(var gate in gates) {
            archerDamages.Add(gate.name, 0);
            ogreDamages.Add(gate.name, 0);
            swordsmanDamages.Add(gate.name, 0);
            archerUnits.Add(gate.name, 0);
            ogreUnits.Add(gate.name, 0);
            swordsmanUnits.Add(gate.name, 0);

            archerCount.Add(gate.name, 0);
            ogreCount.Add(gate.name, 0);
            swordsmanCount.Add(gate.name, 0);
        }

        // Assumes at least Gates.Count gates were found and every Text list has that many entries.
        for(int i = 0; i < Gates.Count; i++) {
            Gates[i].text = gates[i].name;
            archerDamageTextByGate.Add(gates[i].name, archerDamageTexts[i]);
            swordsmanDamageTextByGate.Add(gates[i].name, swordsmanDamageTexts[i]);
            ogreDamageTextByGate.Add(gates[i].name, ogreDamageTexts[i]);

            archerUnitsTextByGate.Add(gates[i].name, archerUnitsTexts[i]);
            swordsmanUnitsTextByGate.Add(gates[i].name, swordsmanUnitsTexts[i]);
            ogreUnitsTextByGate.Add(gates[i].name, ogreUnitsTexts[i]);

            archerCountTextByGate.Add(gates[i].name, archerCountTexts[i]);
            swordsmanCountTextByGate.Add(gates[i].name, swordsmanCountTexts[i]);
            ogreCountTextByGate.Add(gates[i].name, ogreCountTexts[i]);
        }

        var cannons = FindObjectsOfType<Weapon>();
        foreach(var cannon in cannons) {
            // Parent names must be unique across weapons, or the second Add throws.
            var name = cannon.transform.parent.name;
            firedCannonBalls.Add(name, 0);
            firedHoneyFlasks.Add(name, 0);
        }

        for(int i = 0; i < Cannons.Count; i++) {
            // This guard allows more cannon labels than weapons; extra labels keep whatever text
            // they had.
            if(i < cannons.Length) {
                CannonBalls.Add(cannons[i].transform.parent.name, cannonBallsTexts[i]);
                HoneyFlasks.Add(cannons[i].transform.parent.name, honeyFlasksTexts[i]);
                Cannons[i].text = cannons[i].transform.parent.name;
                CannonBalls[cannons[i].transform.parent.name].text = "0";
                HoneyFlasks[cannons[i].transform.parent.name].text = "0";
            }
        }
        // Hidden only after all labels are wired; the Add methods keep updating these Text
        // components while the canvas is inactive.
        canvas.SetActive(false);
    }

    // Update is called once per frame
    void Update() {

    }

    public void AddCannonBall(string cannonName) {
        // Both the counter and the label lookups throw for a cannon name that got no entry in
        // Awake.
        firedCannonBalls[cannonName] += 1;
        CannonBalls[cannonName].text = firedCannonBalls[cannonName].ToString();

    }
    public void AddHoneyFlask(string cannonName) {
        firedHoneyFlasks[cannonName] += 1;
        HoneyFlasks[cannonName].text = firedHoneyFlasks[cannonName].ToString();
    }
    /// <summary>
    /// Matches the exact runtime type, so a subclass of Archer, Swordsman or Ogre falls through.
    /// Any other type is ignored.
    /// </summary>
    public void AddEnemyUnitCount(System.Type enemyType, string gateName) {
        if(enemyType == typeof(Archer)) {
            archerCount[gateName]++;
            // Shown in brackets, so a count of 3 displays as (3).
            archerCountTextByGate[gateName].text = "(" + archerCount[gateName].ToString() + ")";
            return;
        }
        if(enemyType == typeof(Swordsman)) {
            swordsmanCount[gateName]++;
            swordsmanCountTextByGate[gateName].text = "(" + swordsmanCount[gateName].ToString() + ")";
            return;
        }
        if(enemyType == typeof(Ogre)) {
            ogreCount[gateName]++;
            ogreCountTextByGate[gateName].text = "(" + ogreCount[gateName].ToString() + ")";
            return;
        }
    }
    /// <summary>
    /// Adds damageValue to the gate total for that enemy type and shows it with the "n2" format
    /// (1234.5 becomes 1,234.50 in an English culture). It also raises the unit tally the first
    /// time an id is seen.
    /// </summary>
    public void AddDamage(System.Type enemyType, string gateName, float damageValue, int id) {
        if(enemyType == typeof(Archer)) {
            archerDamages[gateName] += damageValue;
            archerDamageTextByGate[gateName].text = archerDamages[gateName].ToString("n2");
            // List.Contains scans linearly, so each call costs more as more distinct enemies are
            // recorded.
            if(!enemiesIDs.Contains(id)) {
                archerUnits[gateName] += 1;
                archerUnitsTextByGate[gateName].text = archerUnits[gateName].ToString();
                enemiesIDs.Add(id);
            }
            return;
        }
        if(enemyType == typeof(Swordsman)) {
            swordsmanDamages[gateName] += damageValue;
            swordsmanDamageTextByGate[gateName].text = swordsmanDamages[gateName].ToString("n2");
            if(!enemiesIDs.Contains(id)) {
                swordsmanUnits[gateName] += 1;
                swordsmanUnitsTextByGate[gateName].text = swordsmanUnits[gateName].ToString();
                enemiesIDs.Add(id);
            }
            return;
        }
        if(enemyType == typeof(Ogre)) {
            ogreDamages[gateName] += damageValue;
            ogreDamageTextByGate[gateName].text = ogreDamages[gateName].ToString("n2");
            if(!enemiesIDs.Contains(id)) {
                ogreUnits[gateName] += 1;
                ogreUnitsTextByGate[gateName].text = ogreUnits[gateName].ToString();
                enemiesIDs.Add(id);
            }
            return;
        }
    }
}
