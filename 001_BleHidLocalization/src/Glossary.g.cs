#pragma warning disable CS1591

namespace BleHid.Localization;
