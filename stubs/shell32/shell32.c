/* Stand-in for shell32.dll's SHChangeNotify on Linux, where Explorer has no counterpart: the tests
   build it as libshell32.dll.so so that FileAssociationService's call finds something to call. */
void SHChangeNotify(int wEventId, int uFlags, void *dwItem1, void *dwItem2)
{
    (void)wEventId; (void)uFlags; (void)dwItem1; (void)dwItem2;
}
