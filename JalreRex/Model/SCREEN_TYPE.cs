/*
 * Three screen size categories, from large to small, for classifying devices.
 */
namespace JalreRex.Model
{
    public enum SCREEN_TYPE { LARGE, MEDIUM, SMALL  }
}
