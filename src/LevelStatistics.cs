/*
 * Accumulates level-wide counters through small Add methods reached via the static Instance:
 * damage by enemy kind, buffs, braziers, graveyards and per-boss events. OnPhotonSerializeView
 * mirrors them over Photon. It always streams the three damage totals, then only the block that
 * matches CurrentRealm, so writer and reader must hold the same CurrentRealm or the reads fall out
 * of step. PhotonSetRealmStatistics sets that realm, and Awake caches the PhotonView and registers
 * Instance.
 */
using UnityEngine;

public class LevelStatistics : MonoBehaviour
{
    //variables
    public PhotonView PhotonView { get; set; }
    /// <summary>
    /// Selects which realm block is streamed. A realm without a case streams only the three damage
    /// totals.
    /// </summary>
    public Realm CurrentRealm { get; set; }
    /// <summary>
    /// Assigned in Awake; a later instance waking replaces an earlier one.
    /// </summary>
    public static LevelStatistics Instance { get; set; }

    /// <summary>
    /// Raised by AddDamageToMelee.
    /// </summary>
    public float DamageBySwordsman;
    public float DamageByRanged;
    public float DamageByMiniBoss;

    /// <summary>
    /// This field and BannermanExtraDamage are synced only when CurrentRealm is Noobland.
    /// </summary>
    public int EnemiesBuffed;

    public float BannermanExtraDamage;

    /// <summary>
    /// Brazier counters are synced only in Trollmeria.
    /// </summary>
    public int BraziersLit;
    public int BraziersUnlit;
    public int BraziersUnlitByWitch;

    /// <summary>
    /// Graveyard counters are synced only in Punsylvania.
    /// </summary>
    public int GraveyardsActivated;
    public int GraveyardsActivatedByMadScientist;

    /// <summary>
    /// Turkey counters are synced only in Noobland.
    /// </summary>
    public int TurkeySpawnedEnemies;
    public int TurkeyStunned;
    public int TurkeyDodge;

    /// <summary>
    /// Krampus counters are synced only in Trollmeria.
    /// </summary>
    public int KrampusCannons;
    public int KrampusBraziers;
    public int KrampusPlayers;
    public int KrampusItems;

    /// <summary>
    /// Bear counters are synced only in Punsylvania.
    /// </summary>
    public float BearDamage;
    public int BearEnemiesSpawnedHit;
    public int BearEnemiesSpawnedRoar;

    //methods
    private void Awake()
    {
        //get components
        PhotonView = GetComponent<PhotonView>();

        Instance = this;
    }

    //send realm statistics
    public void PhotonSetRealmStatistics(Realm realm)
    {
        // Every client must get the same realm, since it sets the stream layout that both sides
        // use.
        CurrentRealm = realm;
    }

    //addDamage
    public void AddDamageToMelee(float value)
    {
        DamageBySwordsman += value;
    }

    public void AddDamageToRanged(float value)
    {
        DamageByRanged += value;
    }


    public void AddDamageToMiniBoss(float value)
    {
        DamageByMiniBoss += value;
    }

    /// <summary>
    /// Adds a count rather than one, so a single call can record several buffed enemies.
    /// </summary>
    public void AddEnemyBuffed(int value)
    {
        EnemiesBuffed += value;
    }

    public void AddBannermanDamage(float damage)
    {
        BannermanExtraDamage += damage;
    }

    //Turkey Enemy
    public void AddEnemiesToTurkey()
    {
        TurkeySpawnedEnemies++;
    }
    public void AddStunToTurkey()
    {
        TurkeyStunned++;
    }
    public void AddDodgeToTurkey()
    {
        TurkeyDodge++;
    }
    //Traps and Barriers
    public void LitBrazier()
    {
        BraziersLit++;
    }
    public void UnlitBrazier()
    {
        BraziersUnlit++;
    }
    public void UnlitBrazierByWitch()
    {
        BraziersUnlitByWitch++;
    }
    public void GraveyardSpawned()
    {
        GraveyardsActivated++;
    }
    public void GraveyardSpawnedByMadScientist()
    {
        GraveyardsActivatedByMadScientist++;
    }

    public void CannonsRotatedByKrampus()
    {
        KrampusCannons++;
    }

    /// <summary>
    /// Takes a count, unlike the Krampus counters that step by one.
    /// </summary>
    public void BraziersExtinguishedByKrampus(int value)
    {
        KrampusBraziers += value;
    }
    public void PlayersSwappedByKrampus(int value)
    {
        KrampusPlayers += value;
    }

    public void ItemsDowngradedByKrampus()
    {
        KrampusItems++;
    }

    public void AddDamageToBear(float value)
    {
        BearDamage += value;
    }
    /// <summary>
    /// Raises the roar tally by the count passed in; EnemiesSpawnedByHit does the same for hits.
    /// </summary>
    public void EnemisSpawnedByRoar(int value)
    {
        BearEnemiesSpawnedRoar += value;
    }
    public void EnemiesSpawnedByHit(int value)
    {
        BearEnemiesSpawnedHit += value;
    }

    //Networking
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        //Is me!
        if (stream.isWriting)
        {
            //what to send
            stream.SendNext(DamageBySwordsman);
            // Values go out as swordsman, mini boss, ranged. The receive branch reads them in this
            // same order, so any reordering must be made on both sides.
            stream.SendNext(DamageByMiniBoss);
            stream.SendNext(DamageByRanged);

            switch (CurrentRealm)
            {
                case Realm.Noobland:
                    stream.SendNext(EnemiesBuffed);
                    stream.SendNext(BannermanExtraDamage);

                    stream.SendNext(TurkeySpawnedEnemies);
                    stream.SendNext(TurkeyStunned);
                    stream.SendNext(TurkeyDodge);

                    break;
                case Realm.Trollmeria:
                    stream.SendNext(BraziersLit);
                    stream.SendNext(BraziersUnlit);
                    stream.SendNext(BraziersUnlitByWitch);

                    // Krampus values go out as braziers, cannons, items, players, which differs
                    // from the declaration order; the reader follows this order.
                    stream.SendNext(KrampusBraziers);
                    stream.SendNext(KrampusCannons);
                    stream.SendNext(KrampusItems);
                    stream.SendNext(KrampusPlayers);

                    break;
                case Realm.Punsylvania:
                    stream.SendNext(GraveyardsActivated);
                    stream.SendNext(GraveyardsActivatedByMadScientist);

                    stream.SendNext(BearDamage);
                    stream.SendNext(BearEnemiesSpawnedHit);
                    stream.SendNext(BearEnemiesSpawnedRoar);
                    break;
            }
        }
        else
        {
            //what to receive
            DamageBySwordsman = (float)stream.ReceiveNext();
            // Each cast must match the boxed type that was sent. Unboxing an int as float, or the
            // reverse, throws InvalidCastException.
            DamageByMiniBoss = (float)stream.ReceiveNext();
            DamageByRanged = (float)stream.ReceiveNext();

            // Reads the block the sender wrote only if both peers have the same CurrentRealm.
            switch (CurrentRealm)
            {
                case Realm.Noobland:
                    EnemiesBuffed = (int)stream.ReceiveNext();
                    BannermanExtraDamage = (float)stream.ReceiveNext();

                    TurkeySpawnedEnemies = (int)stream.ReceiveNext();
                    TurkeyStunned = (int)stream.ReceiveNext();
                    TurkeyDodge = (int)stream.ReceiveNext();
                    break;

                case Realm.Trollmeria:
                    BraziersLit = (int)stream.ReceiveNext();
                    BraziersUnlit = (int)stream.ReceiveNext();
                    BraziersUnlitByWitch = (int)stream.ReceiveNext();

                    KrampusBraziers = (int)stream.ReceiveNext();
                    KrampusCannons = (int)stream.ReceiveNext();
                    KrampusItems = (int)stream.ReceiveNext();
                    KrampusPlayers = (int)stream.ReceiveNext();
                    break;
                case Realm.Punsylvania:
                    GraveyardsActivated = (int)stream.ReceiveNext();
                    GraveyardsActivatedByMadScientist = (int)stream.ReceiveNext();

                    BearDamage = (float)stream.ReceiveNext();
                    BearEnemiesSpawnedHit = (int)stream.ReceiveNext();
                    BearEnemiesSpawnedRoar = (int)stream.ReceiveNext();
                    break;
            }
        }
    }
}
