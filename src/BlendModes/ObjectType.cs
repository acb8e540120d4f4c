/*
 * Object kind, mesh or particle, that selects BlendModeEffect's blend material.
 */
namespace BlendModes
{
  public enum ObjectType
  {
    MeshDefault,
    ParticleDefault
  }
}
