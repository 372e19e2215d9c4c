/*
 * Stand-in for the game's native "decryption" library, which is not available here. It keeps the
 * library's calls (block_size, encrypt, decrypt) with a simple keyed, reversible transform of its
 * own: each byte is XORed with a key byte and added to the previous output byte. It is no real
 * cipher and decodes none of the game's data.
 */
#include <stddef.h>

#define BLOCK_SIZE 16

static const unsigned char key[BLOCK_SIZE] = "stand-in-key-16b";

size_t block_size(void)
{
    return BLOCK_SIZE;
}

/* Returns 0 (false) for a length that is zero or not a whole number of blocks. */
int encrypt(unsigned char *data, unsigned int length)
{
    unsigned char previous = 0;
    if (length == 0 || length % BLOCK_SIZE != 0)
        return 0;
    for (unsigned int i = 0; i < length; i++)
    {
        data[i] = (unsigned char)((data[i] ^ key[i % BLOCK_SIZE]) + previous);
        previous = data[i];
    }
    return 1;
}

int decrypt(unsigned char *data, unsigned int length)
{
    unsigned char previous = 0;
    if (length == 0 || length % BLOCK_SIZE != 0)
        return 0;
    for (unsigned int i = 0; i < length; i++)
    {
        unsigned char encrypted = data[i];
        data[i] = (unsigned char)((encrypted - previous) ^ key[i % BLOCK_SIZE]);
        previous = encrypted;
    }
    return 1;
}
