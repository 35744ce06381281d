/// <summary>
/// The three worlds, named as the realm groups in StatisticsConstants, plus None.
/// </summary>
public enum Realm{
    Noobland,
    Trollmeria,
    Punsylvania,
    None,
    Tutorial
};
