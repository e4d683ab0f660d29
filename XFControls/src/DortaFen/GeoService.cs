/*
 * Abstract base for services that take location updates through Update and expose a Name.
 */
using DortaFen.Location;

namespace DortaFen {
  abstract class GeoService
  {
    abstract internal void Update(GeoLocation location);

    abstract internal string Name { get;  }
  }
}
