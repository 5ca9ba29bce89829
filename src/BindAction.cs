/*
 * One remappable mod action: English and Russian names, two config-backed keys with their
 * defaults, and the callback Binds runs when either key goes down.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace OmniMap
{
    public class BindAction
    {
        public string id;
        public string NameEn, NameRu;
        public ConfigEntry<KeyCode> PrimaryKey, SecondaryKey;
        public KeyCode DefaultPrimary, DefaultSecondary;
        public Action run;

        public string Name => Localizer.Get(NameEn, NameRu);

        /// <summary>
        /// Slot 0 is the primary key; any other slot value means the secondary key.
        /// </summary>
        public KeyCode Get(int slot) { return slot == 0 ? PrimaryKey.Value : SecondaryKey.Value; }
        public void Set(int slot, KeyCode k) { if (slot == 0) PrimaryKey.Value = k; else SecondaryKey.Value = k; ModConfig.MarkDirty(); }
    }
}
