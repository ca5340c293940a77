/* Stand-in for vqdde32.dll and the imaging program behind it, neither of which can be had here.
 * It keeps in memory, for the life of the process, the patients by id and the photos taken of
 * them, and answers the "%VQCMD%=<command>|<code>~<value>|..." commands of TVisiQuickLink from
 * that. It shows no window and paints no image. Build: cc -shared -fPIC -o libvqdde32.so vqdde32.c */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *id, *first, *last, *bdate; } patient;
typedef struct { int id, index, button; char *patid, *tpos; } photo;

static int link_open;
static patient *patients;
static photo *photos;
static int npatients, nphotos;
static char reply[4096];

#define MAXFIELDS 64
static int ncodes, codes[MAXFIELDS];
static char *values[MAXFIELDS];

/* the value of field code, or NULL where the command has none */
static char *field(int code) {
    for (int i = 0; i < ncodes; i++)
        if (codes[i] == code) return values[i];
    return NULL;
}

static int fail(int code, const char *msg) {
    snprintf(reply, sizeof reply, "%s", msg);
    return code;
}

static patient *find_patient(const char *id) {
    for (int i = 0; i < npatients; i++)
        if (strcmp(patients[i].id, id) == 0) return &patients[i];
    return NULL;
}

static void store_patient(const char *id) {
    patient *p = find_patient(id);
    const char *f;
    if (!p) {
        patients = realloc(patients, (npatients + 1) * sizeof *patients);
        p = &patients[npatients++];
        p->id = strdup(id);
    } else {
        free(p->first); free(p->last); free(p->bdate);
    }
    p->first = strdup((f = field(101)) ? f : "");
    p->last = strdup((f = field(102)) ? f : "");
    p->bdate = strdup((f = field(103)) ? f : "");
}

/* reads the tooth positions of s into teeth; any non-digit separates them */
static int read_teeth(const char *s, int *teeth, int max) {
    int n = 0;
    while (s && *s && n < max) {
        if (*s >= '0' && *s <= '9') teeth[n++] = (int)strtol(s, (char **)&s, 10);
        else s++;
    }
    return n;
}

/* a photo matches a search text when they share a tooth position; an empty one matches all */
static int matches(const photo *ph, const char *search) {
    int want[64], have[64];
    int nw = read_teeth(search, want, 64), nh = read_teeth(ph->tpos, have, 64);
    if (nw == 0) return 1;
    for (int i = 0; i < nw; i++)
        for (int j = 0; j < nh; j++)
            if (want[i] == have[j]) return 1;
    return 0;
}

/* the ids of the patient's matching photos, oldest first, joined by '|'; returns their number */
static int list_photos(const char *patid, const char *search) {
    int n = 0;
    size_t len = 0;
    reply[0] = 0;
    for (int i = 0; i < nphotos; i++)
        if (strcmp(photos[i].patid, patid) == 0 && matches(&photos[i], search) && len + 16 < sizeof reply)
            len += snprintf(reply + len, sizeof reply - len, n++ ? "|%d" : "%d", photos[i].id);
    return n;
}

static int command(char *cmd) {
    char *name, *tok, *sep, *patid, *f;
    if (!link_open) return fail(1, "The link is not open");
    if (strncmp(cmd, "%VQCMD%=", 8) != 0) return fail(2, "Not a command");
    name = strtok(cmd + 8, "|");
    ncodes = 0;
    while ((tok = strtok(NULL, "|")) && ncodes < MAXFIELDS) {
        if (!(sep = strchr(tok, '~'))) continue;
        *sep = 0;
        codes[ncodes] = atoi(tok);
        values[ncodes++] = sep + 1;
    }
    if (!name) return fail(3, "Unknown command");
    reply[0] = 0;
    if (strcmp(name, "getxrayinfo") == 0) {
        for (int i = nphotos - 1; i >= 0; i--)
            if (photos[i].index == 0) {
                snprintf(reply, sizeof reply, "200~%d|100~%s|201~%s|600~%d",
                         photos[i].id, photos[i].patid, photos[i].tpos, photos[i].button);
                return 0;
            }
        return fail(6, "No X-ray has been taken");
    }
    patid = field(100);
    if (strcmp(name, "newpat") && strcmp(name, "newphoto") && strcmp(name, "searchphotos") &&
        strcmp(name, "searchphotoids") && strcmp(name, "searchtstatus") &&
        strcmp(name, "getimage") && strcmp(name, "selectimages"))
        return fail(3, "Unknown command");
    if (!patid || !*patid) return fail(4, "No patient id");
    if (strcmp(name, "newpat") == 0) {
        store_patient(patid);
        return 0;
    }
    if (strcmp(name, "newphoto") == 0) {
        store_patient(patid);
        photos = realloc(photos, (nphotos + 1) * sizeof *photos);
        photos[nphotos].id = nphotos + 1;
        photos[nphotos].patid = strdup(patid);
        photos[nphotos].tpos = strdup((f = field(201)) ? f : "");
        photos[nphotos].index = (f = field(11)) && *f ? atoi(f) : -1;
        photos[nphotos].button = (f = field(600)) ? atoi(f) : 0;
        nphotos++;
        return 0;
    }
    if (!find_patient(patid)) return fail(5, "Unknown patient");
    if (strcmp(name, "searchphotos") == 0) {
        snprintf(reply, sizeof reply, "%d", list_photos(patid, field(201)));
    } else if (strcmp(name, "searchphotoids") == 0 || strcmp(name, "selectimages") == 0) {
        list_photos(patid, strcmp(name, "selectimages") ? field(201) : NULL);
    } else if (strcmp(name, "searchtstatus") == 0) {
        unsigned int mask = 0;
        int teeth[64], n, q, d;
        for (int i = 0; i < nphotos; i++) {
            if (strcmp(photos[i].patid, patid)) continue;
            n = read_teeth(photos[i].tpos, teeth, 64);
            for (int j = 0; j < n; j++) {
                q = teeth[j] / 10;
                d = teeth[j] % 10;
                if (q >= 1 && q <= 4 && d >= 1 && d <= 8) mask |= 1u << ((q - 1) * 8 + d - 1);
            }
        }
        snprintf(reply, sizeof reply, "%u", mask);
    } else {
        /* getimage: by photo id where the gif_photoid flag is set, else the newest match */
        int byid = ((f = field(10)) ? atoi(f) : 0) & 2;
        for (int i = nphotos - 1; i >= 0; i--)
            if (strcmp(photos[i].patid, patid) == 0 &&
                (byid ? (f = field(201)) && atoi(f) == photos[i].id : matches(&photos[i], field(201)))) {
                snprintf(reply, sizeof reply, "%d", photos[i].id);
                return 0;
            }
        return fail(6, "No such photo");
    }
    return 0;
}

int VISI_INIT2W(const char *ini_path, void *pm, void *prev_wnd) {
    (void)ini_path; (void)pm; (void)prev_wnd;
    link_open = 1;
    return 0;
}

void VISI_EXIT(void) {
    link_open = 0;
}

int VISI_COMMAND(const char *cmd) {
    char *copy = strdup(cmd ? cmd : "");
    int result;
    fprintf(stderr, "%s\n", copy);
    result = command(copy);
    free(copy);
    return result;
}

/* the link's own buffer, valid until the next command; the caller must not free it */
char *VISI_GETERRORSTR(void) {
    return reply;
}
