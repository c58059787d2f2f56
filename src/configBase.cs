/*
 * Declares one instance double property, MyProperty, and nothing else.
 */
namespace CRAPV3
{
    class configBase
    {
        public double MyProperty { get; set; }
    }
}
