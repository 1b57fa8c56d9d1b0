using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering.Universal;

namespace Brinetor {
public class UnitBlueprint : MonoBehaviour {
    public enum MovementType { ground = 0, water = 1, air = 2, constructionFlood=3 }
    public bool isPerson; //  (only used to multiply damage against infantry)
    public bool isVehicle; // (only used to check if can drive other vehicle)
    public bool canWorkInStorage;
    public bool isNonMilitary; // (only used for localization)
    public string unitName;
    public string namePlural; // the name that will be pluralised
    [TextArea] public string description;
    public Unit.Type type;
    public Mats.Type matType;
    public ObjectPool[] armorPools;
    public ObjectPool[] armorPoolsLow; // when damaged
    public float speed; // blocks / second
    public MovementType movementType; // ground / water / air
    public Sprite[] icons; // 0-basic, 1-veteran, 2-elite
    public int iconWidth;
    public float hitpoints; // health, 1 inf = 10
    public float basicDamage; // front
    public int extraRange; // attack range
    public float basicArmor; // flat amout off damage reduction
    public int basicCapacity; // for transports
    public List<Mats.Type> equipable; // for units that can pick up equipment
    public int crewCount;
    public string driversName;
    public List<Unit.Type> driverTypes;
    public List<Unit.Type> passangerTypes;
    public bool hidePassengers;
    public List<Mats.Type> readySupplies;
    public int jobApplicationWeight;
    public float gimmeSpace; // how much work it will generate per day when it is sent to a corresponding building
    public int nextXPlevel; // amount of xp or next level. default XP gain = 5
    [EnumGrid(3)] public Tech.TechType gainXpTech; // bonus gain xp for the specified tech

    public string TranslatedNameSingular() { return Localize.Translate(unitName); }

    public string TranslatedNameSingularCapital() {
        // The translation must be non-empty, since s[0] throws on an empty string. A one-letter
        // name like "a" still works and becomes "A".
        string s = Localize.Translate(unitName);
        return s[0].ToString().ToUpper() + s.Substring(1);
    }

    /// <summary>
    /// Capitalises the raw namePlural, not its translation. It must be non-empty too.
    /// </summary>
    public string NamePluralCapital() { return char.ToUpper(namePlural[0]) + namePlural.Substring(1); }

    public string TranslatedNamePlural() { return Localize.Translate(namePlural); }
    public string TranslatedNamePluralCapital() {
        // Same non-empty rule as the singular form.
        string s = Localize.Translate(namePlural);
        return s[0].ToString().ToUpper() + s.Substring(1);
    }


    public Sprite Icon(Mats.Type armor) { // do not use for units
        // Any armor other than elite or veteran falls back to the basic icon at index 0.
        if (armor == Mats.Type.eliteArmor) return icons[2];
        if (armor == Mats.Type.veteranArmor) return icons[1];
        return icons[0];
    }

    public Sprite Icon(Unit unit) {
        // Elite is checked before veteran, so a unit carrying both armors shows the elite icon.
        // Icons needs three entries once elite armor can appear.
        if (unit.HasEquipment(Mats.Type.eliteArmor)) return icons[2];
        if (unit.HasEquipment(Mats.Type.veteranArmor)) return icons[1];
        return icons[0];
    }
}
}
