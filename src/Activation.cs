using System;
using System.Collections.Generic;

namespace ZalriLio.Licensing.Client
{
    // Delegate for the dirty work of element extraction, product population etc which can be specific to a GUI or not
    internal delegate bool ActivateFromXml(string XmlResponse, Licence licence, bool extension, object objUserContext);
    internal delegate void DeactivationGetSerialNumber(string strSerialNumber, out IDictionary<string, IList<Licence.Product>> dictRegisteredProducts, object objUserContext);
    internal delegate void DeactivationWork(Licence licence, object objUserContext);
}
