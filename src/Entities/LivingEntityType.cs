/*
 * Numbers sixteen creature kinds from DUGLETTE = 1 to FLYER = 16, so 0, the default value, has no
 * name.
 */
namespace SpaceGame.Entities
{
    enum LivingEntityType
    {
        DUGLETTE = 1,
        BUFFMECHINGTON,
        CRAWLER,
        CHICKEN,
        SPITTER,
        PUNCHER,
        SHEEP,
        KANGIT,
        DEER,
        HOG,
        ANT,
        SPRINGTAIL,
        DOG,
        GEOGUY,
        POPPER,
        FLYER
    }
}
