/* Stand-in for the native JTAG functional-test engine (libjft), which cannot be had here.
 * It holds only jft_DeclareVar, which keeps the aliases declared so far in this process.
 * Built into libjft.so by jft.targets for the tests and the example; the library does not ship it. */
#include <stdlib.h>
#include <string.h>

struct jft_alias
{
    struct jft_alias* next;
    char name[];
};

static struct jft_alias* jft_aliases;

int jft_DeclareVar(const char* alias, const char* varName)
{
    struct jft_alias* a;

    if (varName == NULL || *varName == '\0')
        return 5018; /* DNJFT_VARIABLE_NAME_MISSING */
    if (alias == NULL)
        alias = varName; /* a null alias stands for the variable's own name */
    for (a = jft_aliases; a != NULL; a = a->next)
        if (strcmp(a->name, alias) == 0)
            return 34; /* DNJFT_ALIAS_EXISTING */

    a = malloc(sizeof *a + strlen(alias) + 1);
    if (a == NULL)
        return 2; /* DNJFT_FUNCTION_FAILED */
    strcpy(a->name, alias);
    a->next = jft_aliases;
    jft_aliases = a;
    return 0; /* DNJFT_FUNCTION_PASSED */
}
