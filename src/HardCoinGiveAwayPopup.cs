/*
 * Declares a small popup type that adds nothing beyond SmallBaklavaPopup.
 */
using UnityEngine;

public class HardCoinGiveAwayPopup : SmallBaklavaPopup {
}
