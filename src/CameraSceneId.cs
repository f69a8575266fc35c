/// <summary>
/// Names each camera scene, from the craft room and guidebook through town streets, gates, shops
/// and forest locations.
/// </summary>
public enum CameraSceneId
{
    CraftRoom,
    Craft,
    Guidebook,
    SaleRoom,
    Street1,
    Street2,
    Street3,
    Gate1,
    Gate2,
    ManaOven,
    InkShop,
    PaperShop,
    ForestStreet1,
    ForestStreet2,
    ForestStreet3,
    ForestStreet4,
    ForestInside
}
